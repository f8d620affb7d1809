using System.Text.RegularExpressions;

namespace SRCReaderWriter.Reader.StringMatching
{
    /// <summary>
    /// Base class for matching strings to "one integer group" expressions, 
    /// e.g. value that goes alone in string.
    /// This class returns null if no result.
    /// </summary>
    abstract class OneIntGroupMatch : MatchableItem<int?>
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
        public override int? Match(string strToSearch)
        {
            // Patterns are case-sensitive and unanchored, so they may sit anywhere in the line.
            // Only the first occurrence is read.
            var m = Regex.Match(strToSearch, MatchPattern);

            if (m.Groups.Count == 2)
            {
                return this.ParseInt(m.Groups[1].Value);
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// This class matches advance in format of $ADVANCE
    /// </summary>
    internal class AdvanceMatch : OneIntGroupMatch
    {
        #region [Helping Members]

        /// <summary>
        /// Only a run of digits is captured, so '$ADVANCE = 3' gives 3. Blanks are allowed around
        /// '='.
        /// </summary>
        private const string MatchPatternAdvance = @"[\s\t]*\$ADVANCE[\s\t]*=[\s\t]*(\d+)";

        #endregion

        #region [Pattern Members]

        /// <summary>
        /// Pattern to search for in the given string.
        /// </summary>
        protected override string MatchPattern
        {
            get { return MatchPatternAdvance; }
        }
        #endregion
        
    }

    /// <summary>
    /// This class matches base in format of $BASE
    /// </summary>
    internal class BaseMatch : OneIntGroupMatch
    {
        #region [Helping Members]

        /// <summary>
        /// '$BASE=BASE_DATA[2]' captures 2. Blanks are allowed only around '=', not inside the
        /// brackets.
        /// </summary>
        private const string MatchPatternBase = @"\$BASE[\s\t]*=[\s\t]*BASE_DATA\[(\d+)\]";

        #endregion

        #region [Pattern Members]

        /// <summary>
        /// Pattern to search for in the given string.
        /// </summary>
        protected override string MatchPattern
        {
            get { return MatchPatternBase; }
        }
        #endregion
        
    }

    /// <summary>
    /// This class matches tool in format of $TOOL
    /// </summary>
    internal class ToolMatch : OneIntGroupMatch
    {
        #region [Helping Members]

        /// <summary>
        /// '$TOOL = TOOL_DATA[1]' captures 1. As with $BASE, blanks inside the brackets are not
        /// accepted.
        /// </summary>
        private const string MatchPatternTool = @"\$TOOL[\s\t]*=[\s\t]*TOOL_DATA\[(\d+)\]";

        #endregion

        #region [Pattern Members]

        /// <summary>
        /// Pattern to search for in the given string.
        /// </summary>
        protected override string MatchPattern
        {
            get { return MatchPatternTool; }
        }
        #endregion
        
    }
}
