using System;
using System.Collections.Generic;
using System.Linq;
using CommonUtilities;
using SRCReaderWriter.Reader.StringMatching;

namespace SRCReaderWriter.Reader.SRCFillers
{
    /// <summary>
    /// Base class for all classes that parse strings into SRC-file container
    /// </summary>
    abstract class SRCFiller
    {
        /// <summary>
        /// Container, in which to fill its fields with the parsed data
        /// </summary>
        public SRCFileContainer SRCContainer { get; set; }

        /// <summary>
        /// Tries to parse string and fill setts fields with necessary values
        /// </summary>
        /// <param name="strToParse">String to parse</param>
        /// <returns>TRUE when string was parsed, FALSE otherwise</returns>
        public abstract bool TryParseStringIntoContainer(string strToParse);
    }

    /// <summary>
    /// Class that tries to parse src-file for variables:
    /// 
    /// Name of the program
    /// </summary>
    class SRCFiller_ProgramName : SRCFiller
    {
        StringMatching.ProgramNameMatch _Matcher = new ProgramNameMatch();

        /// <summary>
        /// A null match leaves the container untouched and reports the line as not parsed. A later
        /// matching line overwrites the earlier name, so the last one wins.
        /// </summary>
        public override bool TryParseStringIntoContainer(string strToParse)
        {
            string programName = _Matcher.Match(strToParse);
            // SRCContainer is only read on a match, so it may still be unset while lines fail to
            // match.
            if (programName != null)
                SRCContainer.ProgramName = programName;

            return programName != null;
        }
    }

    /// <summary>
    /// Class that tries to parse src-file for variables:
    /// 
    /// $ADVANCE[=][number]
    /// </summary>
    class SRCFiller_Advance : SRCFiller
    {
        StringMatching.AdvanceMatch _Matcher = new AdvanceMatch();

        public override bool TryParseStringIntoContainer(string strToParse)
        {
            // Each matching line overwrites Advance, so the last $ADVANCE in the file is the one
            // kept.
            int? advance = _Matcher.Match(strToParse);
            if (advance.HasValue)
                SRCContainer.Advance = advance.Value;

            return advance.HasValue;
        }
    }

    /// <summary>
    /// Class that tries to parse src-file for variables:
    /// 
    /// BAS(#VEL_CP, [number])
    /// </summary>
    class SRCFiller_Velocity : SRCFiller
    {
        StringMatching.VelocityMatch _Matcher = new VelocityMatch();

        public override bool TryParseStringIntoContainer(string strToParse)
        {
            // The matched value is stored as read, with no unit conversion into Velocity_mps.
            float? velocity = _Matcher.Match(strToParse);
            if (velocity.HasValue)
                SRCContainer.Velocity_mps = velocity.Value;

            return velocity.HasValue;
        }
    }

    /// <summary>
    /// Class that tries to parse src-file for variables:
    /// 
    /// $BASE=BASE_DATA[number]
    /// </summary>
    class SRCFiller_Base : SRCFiller
    {
        StringMatching.BaseMatch _Matcher = new BaseMatch();

        public override bool TryParseStringIntoContainer(string strToParse)
        {
            // The index is stored exactly as written in the file, with no shift to zero-based.
            int? baseIndex = _Matcher.Match(strToParse);
            if (baseIndex.HasValue)
                SRCContainer.BaseIndex = baseIndex.Value;

            return baseIndex.HasValue;
        }
    }

    /// <summary>
    /// Class that tries to parse src-file for variables:
    /// 
    /// $TOOL=TOOL_DATA[number]
    /// </summary>
    class SRCFiller_Tool : SRCFiller
    {
        StringMatching.ToolMatch _Matcher = new ToolMatch();

        public override bool TryParseStringIntoContainer(string strToParse)
        {
            int? toolIndex = _Matcher.Match(strToParse);
            if (toolIndex.HasValue)
                SRCContainer.ToolIndex = toolIndex.Value;

            return toolIndex.HasValue;
        }
    }

    /// <summary>
    /// Class that tries to read x-y-z-a-b-c-s-t-v coordinates in form of joints position (@FrameEnumeration)  
    /// </summary>
    abstract class SRCFiller_JointsPoint : SRCFiller
    {
        #region [Matching Definition]

        /// <summary>
        /// Implement this method to return the matcher of the sought point.
        /// </summary>
        protected abstract SRCReaderWriter.Reader.StringMatching.JointsPointMatch PointMatcher { get; }

        #endregion

        #region [Pasrsing Algorithm]

        /// <summary>
        /// Joint points go only into RobotPath, never into FramesRaster, so they are not grouped by
        /// separator lines.
        /// </summary>
        public override bool TryParseStringIntoContainer(string strToParse)
        {
            // Match point

            // First of all, try load the match
            var point = this.PointMatcher.Match(strToParse);

            // Then try read the value
            if (point != null)
            {
                // Add point to the appropriate list of rasrer points
                if (SRCContainer.RobotPath != null)
                    SRCContainer.RobotPath.Add(point);

                // The line counts as parsed even when RobotPath is null and the point is
                // discarded.
                return true;
            }
            return false;
        }

        #endregion
        
    }

    /// <summary>
    /// Class that tries to read the PTP {A1 ...} x-y-z-a-b-c-v-t coordinates in form of joints position (@FrameEnumeration)  
    /// </summary>
    class SRCFiller_JointsPoint_PTP : SRCFiller_JointsPoint
    {
        #region [Matching Definition]

        /// <summary>
        /// Matcher of the sought point
        /// </summary>
        private SRCReaderWriter.Reader.StringMatching.PointMatch_Joints_PTP _PointMatcher;

        /// <summary>
        /// Implement this method to return the matcher of the sought point.
        /// </summary>
        protected override SRCReaderWriter.Reader.StringMatching.JointsPointMatch PointMatcher
        {
            // The matcher is created on first access and reused for every later line.
            get { return _PointMatcher ?? (_PointMatcher = new PointMatch_Joints_PTP()); }
        }
        #endregion
    }

    /// <summary>
    /// Class that tries to read the LIN {A1 ...} x-y-z-a-b-c-v-t coordinates in form of joints position (@FrameEnumeration)  
    /// </summary>
    class SRCFiller_JointsPoint_LIN : SRCFiller_JointsPoint
    {
        #region [Matching Definition]

        /// <summary>
        /// Matcher of the sought point
        /// </summary>
        private SRCReaderWriter.Reader.StringMatching.PointMatch_Joints_LIN _PointMatcher;

        /// <summary>
        /// Implement this method to return the matcher of the sought point.
        /// </summary>
        protected override SRCReaderWriter.Reader.StringMatching.JointsPointMatch PointMatcher
        {
            get { return _PointMatcher ?? (_PointMatcher = new PointMatch_Joints_LIN()); }
        }
        #endregion

    }

    /// <summary>
    /// Class that tries to read x-y-z-a-b-c coordinates in form of framing position (@JointsEnumeration) 
    /// </summary>
    abstract class SRCFiller_FramePoint : SRCFiller
    {
        #region [Matching Definition]

        /// <summary>
        /// Implement this method to return the matcher for the sought point.
        /// </summary>
        protected abstract SRCReaderWriter.Reader.StringMatching.CartesianPointMatch PointMatcher { get; }

        #endregion

        #region [Pasrsing Algorithm]

        /// <summary>
        /// Frame points go into both the current raster line and RobotPath. FramesRaster must not
        /// be null, since LastOrDefault throws on a null source.
        /// </summary>
        public override bool TryParseStringIntoContainer(string strToParse)
        {
            // Match point

            // First of all, try load the match
            var point = this.PointMatcher.Match(strToParse);

            // Then try read the value
            if (point != null)
            {
                // Add point to the appropriate list of rasrer points
                {
                    // Before the first ';-- SEQ_' separator the raster is empty, so the point
                    // reaches only RobotPath. Separator and point lines must be fed in file order
                    // for the grouping to hold.
                    var lastRasterLine = SRCContainer.FramesRaster.LastOrDefault();

                    if (lastRasterLine != null)
                    {
                        lastRasterLine.Add(point);
                    }
                }

                if (SRCContainer.RobotPath != null)
                    SRCContainer.RobotPath.Add(point);

                return true;
            }
            return false;
        }

        #endregion
        
    }

    /// <summary>
    /// Class that tries to read the PTP {X ...} x-y-z-a-b-c-s-t coordinates in form of framing position (@JointsEnumeration)
    /// </summary>
    class SRCFiller_FramePoint_PTP : SRCFiller_FramePoint
    {
        #region [Matching Definition]

        /// <summary>
        /// Matcher of the sought point
        /// </summary>
        private SRCReaderWriter.Reader.StringMatching.CartesianPointMatch _PointMatcher;

        /// <summary>
        /// Implement this method to return the matcher for the sought point.
        /// </summary>
        protected override SRCReaderWriter.Reader.StringMatching.CartesianPointMatch PointMatcher
        {
            get { return _PointMatcher ?? (_PointMatcher = new PointMatch_Cartesian_PTP()); }
        }

        #endregion

    }

    /// <summary>
    /// Class that tries to read the LIN {X ...} x-y-z-a-b-c-s-t coordinates in form of framing position (@JointsEnumeration)
    /// </summary>
    class SRCFiller_FramePoint_LIN : SRCFiller_FramePoint
    {
        #region [Matching Definition]

        /// <summary>
        /// Matcher of the sought point
        /// </summary>
        private SRCReaderWriter.Reader.StringMatching.CartesianPointMatch _PointMatcher;

        /// <summary>
        /// Implement this method to return the matcher for the sought point.
        /// </summary>
        protected override SRCReaderWriter.Reader.StringMatching.CartesianPointMatch PointMatcher
        {
            get { return _PointMatcher ?? (_PointMatcher = new PointMatch_Cartesian_LIN()); }
        }

        #endregion
        
    }

    /// <summary>
    /// Class that tries to read separator line ';-- SEQ_...' in the body of src-file.
    /// If succesful, it must add new OrientedPoints line into the container.
    /// </summary>
    class SRCFiller_NewPointsLine : SRCFiller
    {
        /// <summary>
        /// The separator may stand anywhere in the line and is compared ignoring case under the
        /// current culture, so ';-- seq_' also starts a new raster line.
        /// </summary>
        public override bool TryParseStringIntoContainer(string strToParse)
        {
            // Check if our string is separator line or not.
            if (strToParse.IndexOf(";-- SEQ_", StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                // Every separator opens a fresh list. Two separators in a row leave an empty
                // raster line, and the points that follow go only to the newest list.
                SRCContainer.FramesRaster.Add(new List<OrientedPoint>());

                // This line is parsed, return true
                return true;
            }
 
            // This line was not parsed, return false
            return false;
        }
    }
}
