using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SRCReaderWriter.Reader.StringMatching
{
    /// <summary>
    /// Base class for matching strings to "every-type-of-probing-file-as-joints-point" pattern.
    ///     {prefix} {A1 ...} declares the "joints point" to be matched.
    /// </summary>
    abstract class JointsPointMatch : MatchableItem<JointsPosition>
    {
        #region [Abstract Definitions]

        /// <summary>
        /// String to search for operator.
        /// </summary>
        protected abstract string MatchPrefix { get; }

        #endregion

        #region [Matching Algorithm]

        /// <summary>
        /// Analyses the given string for pattern:
        /// 
        ///   {prefix} {A1 ...}
        /// 
        /// where prefix is optional to be implemented
        /// </summary>
        /// <param name="strToSearch"></param>
        /// <returns></returns>
        public override JointsPosition Match(string strToSearch)
        {
            // Contains is an ordinal, case-sensitive test that matches the prefix anywhere in the
            // line, not only at its start. "SLIN" also contains "LIN". A null line throws here.
            if (strToSearch.Contains(this.MatchPrefix))
            {
                // The joints come from the A<n> values in the line. The JointsPosition constructor
                // copies them only if at least six were parsed.
                return new JointsPosition(RobotCoordinatesConverter.GetJointsFromLANDALIAString(strToSearch));
            }

            // Null means this matcher does not claim the line.
            return null;
        }

        #endregion

        #region [Helping Methods]

        /// <summary>
        /// Read the joints position from GROUP item
        /// </summary>
        /// <param name="m">Group that was matched.</param>
        /// <returns></returns>
        private JointsPosition GetFrameFromMatch(Match m)
	    {
		    JointsPosition position = new JointsPosition();

		    for (int i = 0; i < 6; i++)
			    position[i] = ParseFloat(m.Groups[i + 1].Value);

		    return position;
	    }

        #endregion


    }

    /// <summary>
    /// Class for matching strings to "PTP joints point" probing line. PTP declares the "joints point" within the brackets to be matched:
    /// 
    ///   PTP {A1 ...}
    /// 
    /// </summary>
    class PointMatch_Joints_PTP : JointsPointMatch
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
    /// Class for matching strings to "LIN joints point" probing line. LIN declares the "joints point" within the brackets to be matched:
    /// 
    ///   LIN {A1 ...}
    /// 
    /// </summary>
    class PointMatch_Joints_LIN : JointsPointMatch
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
