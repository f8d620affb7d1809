using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SRCReaderWriter.Reader.StringMatching
{
    /// <summary>
    /// Base class for matching strings to string pattern.
    /// </summary>
    /// <typeparam name="T">Type of the match result.</typeparam>
    abstract class MatchableItem<T>
    {
        #region [Abstract Methods]

        /// <summary>
        /// Performs match of the string to desired pattern
        /// </summary>
        /// <param name="strToSearch">String to search in</param>
        public abstract T Match(string strToSearch);

        #endregion

        #region [Helping Methods]

        /// <summary>
        /// Converts karel notation of float to system float
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected float ParseFloat (string str)
        {
            float flt;
            // Invariant culture fixes '.' as the decimal separator whatever the machine culture,
            // so '0.25' reads as 0.25 everywhere. Text that fails to parse yields 0, the same
            // result as a literal zero.
            if (float.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out flt))
            { 
                return flt;
            }

            return 0;
        }

        /// <summary>
        /// Converts karel notation of integer to system integer type
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected int ParseInt(string str)
        {
            int val;
            // NumberStyles.Any permits a decimal point, so '3.0' gives 3 while '3.5' fails and
            // gives 0. Values beyond the int range also give 0.
            if (int.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out val))
            {
                return val;
            }

            return 0;
        }
        
        #endregion
        
    }
}
