using System.Text.RegularExpressions;

namespace SRCReaderWriter.Reader.StringMatching
{
    /// <summary>
    /// Base class for matching strings to "one float group" expressions, 
    /// e.g. value that go alone in string.
    /// This class returns null if no result.
    /// </summary>
    abstract class OneFloatGroupMatch : MatchableItem<float?>
    {
        #region [Abstract Definitions]

        /// <summary>
        /// Pattern to search for in the given string.
        /// </summary>
        protected abstract string MatchPattern { get;}

        #endregion

        #region [Matching Algorithm]

        /// <summary>
        /// Analyses the given string for pattern and parses result into resulting class
        /// </summary>
        /// <param name="strToSearch"></param>
        /// <returns></returns>
        public override float? Match(string strToSearch)
        {
            // The pattern is matched case-sensitively anywhere in the line, and only its first
            // occurrence is read.
            var m = Regex.Match(strToSearch, MatchPattern);

            if (m.Groups.Count == 2)
            {
                return this.ParseFloat(m.Groups[1].Value);
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// This class matches velocity in format of BAS(#VEL_CP, ...)
    /// </summary>
    internal class VelocityMatch : OneFloatGroupMatch
    {
        #region [Helping Members]

        /// <summary>
        /// The capture runs greedily up to the last ')' before any ';', so 'BAS(#VEL_CP, 0.2) ; x'
        /// yields '0.2'. A trailing blank, as in '0.2 )', is accepted by ParseFloat.
        /// </summary>
        private const string MatchPatternVelocity = @"BAS[\s\t]*\([\s\t]*#VEL_CP[\s\t]*,[\s\t]*([^;]+)\)";

        #endregion
        
        #region [Pattern Members]

        /// <summary>
        /// Pattern to search for in the given string.
        /// </summary>
        protected override string MatchPattern
        {
            get { return MatchPatternVelocity; }
        }
        #endregion
        
    }
}
