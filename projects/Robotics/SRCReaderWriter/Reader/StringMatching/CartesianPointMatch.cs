using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SRCReaderWriter.Reader.StringMatching
{
    /// <summary>
    /// Base class for matching strings to "every-type-of-probing-file-as-cartesian-point" pattern.
    ///     {prefix} {X ...} declares the "cartesian point" to be matched.
    /// </summary>
    abstract class CartesianPointMatch : MatchableItem<RobotFrame>
    {
        #region [Abstract Definitions]

        /// <summary>
        /// String to search for operator.
        /// </summary>
        protected abstract string MatchPrefix { get;}

        #endregion
        
        #region [Matching Algorithm]

        /// <summary>
        /// Analyses the given string for pattern:
        /// 
        ///   {prefix} {X ...}
        /// 
        /// where prefix is optional to be implemented
        /// </summary>
        /// <param name="strToSearch"></param>
        /// <returns></returns>
        public override RobotFrame Match(string strToSearch)
        {
            // Contains is an ordinal, case-sensitive substring test anywhere in the line. So 'lin'
            // is not found, but the prefix inside a longer word is. MatchPrefix must not be null,
            // or Contains throws.
            if (strToSearch.Contains(this.MatchPrefix))
            {
                // The whole line, prefix included, is handed to the converter and its result is
                // passed on unchanged. The fillers treat a null result as a line that was not
                // parsed.
                var position = RobotCoordinatesConverter.GetFrameFromLANDALIAString(strToSearch);
                return position;
            }

            return null;
        }

        #endregion

    }

    /// <summary>
    /// Class for matching strings to "PTP cartesian point" probing line. PTP declares the "cartesian point" within the brackets to be matched:
    /// 
    ///   PTP {X ...}
    /// 
    /// </summary>
    class PointMatch_Cartesian_PTP : CartesianPointMatch
    {
        #region [Abstract Definitions]

        /// <summary>
        /// String to search for.
        /// </summary>
        protected override string MatchPrefix
        {
            get
            {
                return "PTP";
            }
        }

        #endregion

    }

    /// <summary>
    /// Class for matching strings to "LIN cartesian point" probing line. LIN declares the "cartesian point" within the brackets to be matched:
    /// 
    ///   LIN {X ...}
    /// 
    /// </summary>
    class PointMatch_Cartesian_LIN : CartesianPointMatch
    {
        #region [Abstract Definitions]

        /// <summary>
        /// String to search for.
        /// </summary>
        protected override string MatchPrefix
        {
            get
            {
                return "LIN";
            }
        }

        #endregion

    }
}
