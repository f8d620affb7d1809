using System.Text.RegularExpressions;

namespace SRCReaderWriter.Reader.StringMatching
{
    /// <summary>
    /// Base class for matching strings to "one string group" expressions, 
    /// e.g. value that go alone in string.
    /// This class returns null if no result.
    /// </summary>
    abstract class OneStringGroupMatch : MatchableItem<string>
    {
        #region [Abstract Definitions]

        /// <summary>
        /// Pattern to search for in the given string.
        /// </summary>
        protected abstract string MatchPattern { get; }

        #endregion

        #region [Matching Algorithm]

        /// <summary>
        /// Analyses the given string for pattern and parses result into resulting class
        /// </summary>
        /// <param name="strToSearch"></param>
        /// <returns></returns>
        public override string Match(string strToSearch)
        {
            // Only the first match in the line is used.
            var m = Regex.Match(strToSearch, MatchPattern);

            if (m.Groups.Count == 2)
            {
                return m.Groups[1].Value;
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// This class matches program name in the beginning of the file.
    /// </summary>
    internal class ProgramNameMatch : OneStringGroupMatch
    {
        #region [Helping Members]

        /// <summary>
        /// Only a parameterless definition matches, so 'DEF MAIN( )' gives 'MAIN' while 'DEF
        /// MAIN(X)' does not. The blank after DEF is optional.
        /// </summary>
        private const string MatchPatternProgramName = @"DEF[\s\t]*(\w+)\([\s\t]*\)";

        #endregion

        #region [Pattern Members]

        /// <summary>
        /// Pattern to search for in the given string.
        /// </summary>
        protected override string MatchPattern
        {
            get { return MatchPatternProgramName; }
        }
        #endregion
        
    }
}
