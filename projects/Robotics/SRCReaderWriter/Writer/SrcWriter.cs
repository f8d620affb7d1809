/*
 * Builds a robot program as text in a StringBuilder and then writes it to a stream.
 * WriteSRCToStream calls WriteProgram, which emits in order a header (program name, initialization
 * lines, advance, velocities, base and tool, scan off), the movement block from the subclass's
 * GetMovementPoints, and the footer. SrcWriter_Raster supplies the movement block from the
 * container's raster of scan lines. Every line passes through the single SRCWriterHelper in
 * _SRCWriterHelper, which adds its indentation prefix and formats floats with a dot as decimal
 * separator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using CommonUtilities;

namespace SRCReaderWriter.Writer
{
    public class SrcWriter_Raster : SrcWriter
    {
        /// <summary>
        /// When true, each odd-indexed scan line (1, 3, ...) is written back to front, so
        /// consecutive lines alternate direction. A reversed copy is made and the container's lists
        /// are left unchanged.
        /// </summary>
        public bool DoConvertToMeander
        {
            get;
            set;
        }
        public SrcWriter_Raster( bool doConvertRasterToMeander = false )
        {
            this.DoConvertToMeander = doConvertRasterToMeander;
        }

        /// <summary>
        /// Throws on a null or empty raster. Each line gets a comment with its raster index j, even
        /// if it is then skipped for being empty. For a line of four points p0..p3: p0 uses
        /// FORMAT_POINT_LIN, p1 and p2 use FORMAT_POINT_LIN_CDIS, and p3 uses FORMAT_POINT_LIN. A
        /// single-point line yields only the start line. A two-point line yields two plain LIN
        /// lines.
        /// </summary>
        protected override void GetMovementPoints( SRCFileContainer container, StringBuilder strBuilder )
        {
            var FramesRaster = container.FramesRaster;
            if ( FramesRaster == null || FramesRaster.Count == 0 )
                throw new Exception( "Raster is empty" );
          
            bool isFirstStep = true;
            for ( int j = 0 ; j < FramesRaster.Count ; j++ )
            {
                _SRCWriterHelper.AppendLine( string.Format( SRCFileStrings.Format_COMMENT_NEW_SCAN_LINE, j ), strBuilder );
                var scanLine = FramesRaster[ j ];
                // With j = 1 and points [p0, p1, p2], the line becomes [p2, p1, p0]. The check
                // runs before the empty test, and reversing an empty line leaves it empty.
                if ( this.DoConvertToMeander && j % 2 == 1 )
                {
                    List<OrientedPoint> reverted = new List<OrientedPoint>();
                    for ( int k = ( scanLine.Count - 1 ) ; k >= 0 ; k-- )
                    {
                        reverted.Add( scanLine[ k ] );
                    }
                    scanLine = reverted;
                }
                if ( scanLine.Count == 0 )
                    continue;
                int index = 0;
                // isFirstStep survives empty lines, so PTP_POS_ACT is written once, just before
                // the first non-empty line's start point.
                if ( isFirstStep )
                {
                    _SRCWriterHelper.AppendLine( SRCFileStrings.PTP_POS_ACT, strBuilder );
                    isFirstStep = false;
                }
                // start point is moved with simple lin
                _SRCWriterHelper.AppendLine( GetPointString( SRCFileStrings.FORMAT_POINT_LIN, scanLine[ index++ ] ), strBuilder );

                // Stops one short of the last point so that point is written below with the plain
                // LIN format.
                while ( index < scanLine.Count - 1 )
                    _SRCWriterHelper.AppendLine( GetPointString( SRCFileStrings.FORMAT_POINT_LIN_CDIS, scanLine[ index++ ] ), strBuilder );
                // end point is moved with simple lin
                if ( index < scanLine.Count )
                    _SRCWriterHelper.AppendLine( GetPointString( SRCFileStrings.FORMAT_POINT_LIN, scanLine[ index++ ] ), strBuilder );
            }
        }
    }

    /// <summary>
    /// Shared formatting for the writers: prefixes each line with Indentation and turns floats into
    /// dot-decimal text. Indent and Unindent do nothing here, so Indentation stays empty unless a
    /// subclass changes it.
    /// </summary>
    public class SRCWriterHelper
    {
        protected string Indentation = string.Empty;

        public virtual void Indent()
        {
        }

        public virtual void Unindent()
        {
        }
        public void AppendLine( string strToAppend, StringBuilder strBuilder )
        {
            strBuilder.AppendLine( Indentation + strToAppend );
        }

        public void AppendEmptyLine( StringBuilder strBuilder )
        {
            AppendLine( string.Empty, strBuilder );
        }

        /// <summary>
        /// Formats with the current culture, then swaps commas for dots. Under a comma-decimal
        /// culture, 12.5 is first rendered "12,5" and comes out "12.5".
        /// </summary>
        public string GetFloatStringInvariantComma( float number )
        {
            return number.ToString( CultureInfo.CurrentCulture ).Replace( ",", "." );
        }
        /// <summary>
        /// Fills eight format slots from indexes 0 to 7 of the point's indexer, all through the
        /// dot-decimal conversion.
        /// </summary>
        public string GetPointString( string formatPoint, RobotFrame point )
        {
            return string.Format( formatPoint, GetFloatStringInvariantComma( point[ 0 ] ), GetFloatStringInvariantComma( point[ 1 ] ), GetFloatStringInvariantComma( point[ 2 ] ), GetFloatStringInvariantComma( point[ 3 ] ), GetFloatStringInvariantComma( point[ 4 ] ), GetFloatStringInvariantComma( point[ 5 ] ), GetFloatStringInvariantComma( point[ 6 ] ), GetFloatStringInvariantComma( point[ 7 ] ) );
        }
        public string GetStringAdvance( SRCFileContainer container )
        {
            return string.Format( SRCFileStrings.Format_Advance, container.Advance );
        }
    }

    /// <summary>
    /// Template for writing a program. Subclasses provide GetMovementPoints and may override the
    /// declaration, initialization, header and writing steps.
    /// </summary>
    public abstract class SrcWriter
    {
        #region Common utility methods
        protected abstract void GetMovementPoints( SRCFileContainer container, StringBuilder strBuilder );
        /// <summary>
        /// Dispatches on the runtime type, testing RobotFrame and JointsPosition before the general
        /// OrientedPoint case. A null point gives an empty string, which the caller still appends
        /// as a line.
        /// </summary>
        protected string GetPointString( string formatPoint, OrientedPoint point )
        {
            if ( point == null )
                return string.Empty;
            if ( point is RobotFrame )
                return GetPointString_RobotFrame( formatPoint, point as RobotFrame );
            if ( point is JointsPosition )
                return GetPointString_Joint( formatPoint, point as JointsPosition );
            if ( point is OrientedPoint )
                return GetPointString_OrientedPoint( formatPoint, point as OrientedPoint );
            Trace.TraceWarning( "SrcWriter: given point has wrong type and cannot be converted to string, {0}", point );
            return string.Empty;
        }
        /// <summary>
        /// Slots {0} to {5} get indexes 0 to 5 of the point, and {6} and {7} get the S and T
        /// fragments.
        /// </summary>
        private string GetPointString_RobotFrame( string formatPoint, RobotFrame point )
        {
            string sString, tString;
            GetSTStrings( point, out sString, out tString );

            return string.Format( formatPoint, _SRCWriterHelper.GetFloatStringInvariantComma( point[ 0 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 1 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 2 ] ),
                _SRCWriterHelper.GetFloatStringInvariantComma( point[ 3 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 4 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 5 ] ), sString, tString );
        }
        /// <summary>
        /// A negative S or T leaves its fragment empty. Otherwise S = 2 gives ",S 2", so a format
        /// can place the fragments directly after the last coordinate.
        /// </summary>
        private static void GetSTStrings( RobotFrame point, out string S, out string T )
        {
            S = string.Empty;
            T = string.Empty;
            if ( point.S >= 0 )
            {
                S = string.Format( ",S {0}", point.S );
            }
            if ( point.T >= 0 )
            {
                T = string.Format( ",T {0}", point.T );
            }
        }
        /// <summary>
        /// Only six arguments are passed. A format used with joint positions must therefore not
        /// reference {6} or {7}, or string.Format throws FormatException.
        /// </summary>
        private string GetPointString_Joint( string formatPoint, JointsPosition point )
        {
            return string.Format( formatPoint, _SRCWriterHelper.GetFloatStringInvariantComma( point[ 0 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 1 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 2 ] ),
                _SRCWriterHelper.GetFloatStringInvariantComma( point[ 3 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 4 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 5 ] ) );
        }
        /// <summary>
        /// Empty strings fill {6} and {7}, so the same eight-slot formats used for RobotFrame also
        /// work for plain points.
        /// </summary>
        private string GetPointString_OrientedPoint( string formatPoint, OrientedPoint point )
        {
            return string.Format( formatPoint, _SRCWriterHelper.GetFloatStringInvariantComma( point[ 0 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 1 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 2 ] ),
                _SRCWriterHelper.GetFloatStringInvariantComma( point[ 3 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 4 ] ), _SRCWriterHelper.GetFloatStringInvariantComma( point[ 5 ] ), string.Empty, string.Empty );
        }
        #endregion // Common utility methods

        #region Writing methods

        protected virtual void GetDeclarationSection( SRCFileContainer container, StringBuilder strBuilder )
        {
            GetProgramDefinitionString( container.ProgramName, strBuilder );
        }
        protected virtual void StartInitializationSection( SRCFileContainer container, StringBuilder strBuilder )
        {
            _SRCWriterHelper.AppendLine( SRCFileStrings.CommentInitialization, strBuilder );
            _SRCWriterHelper.AppendLine( SRCFileStrings.Initializing_BAS, strBuilder );
            _SRCWriterHelper.AppendLine( SRCFileStrings.Initializing_VEL_ORI1, strBuilder );
            _SRCWriterHelper.AppendLine( SRCFileStrings.Initializing_VEL_ORI2, strBuilder );
            _SRCWriterHelper.AppendLine( SRCFileStrings.Initializing_ACC_ORI1, strBuilder );
            _SRCWriterHelper.AppendLine( SRCFileStrings.Initializing_ACC_ORI2, strBuilder );
        }
        protected void GetProgramDefinitionString( string programName, StringBuilder strBuilder )
        {
            _SRCWriterHelper.AppendLine( string.Format( SRCFileStrings.Format_ProgramName, programName ), strBuilder );
        }
        /// <summary>
        /// Only the two container velocities go through the dot-decimal conversion. Acceleration
        /// 100 and the approximation values 30 and 10 are fixed integers.
        /// </summary>
        protected void GetStringVelocity( SRCFileContainer container, StringBuilder strBuilder )
        {
            _SRCWriterHelper.AppendLine( string.Format( SRCFileStrings.Format_VelocityPTP_BAS, _SRCWriterHelper.GetFloatStringInvariantComma( container.Velocity_pcnt ) ), strBuilder );
            _SRCWriterHelper.AppendLine( string.Format( SRCFileStrings.Format_Acc_PTP, 100 ), strBuilder );
            _SRCWriterHelper.AppendLine( string.Format( SRCFileStrings.Format_APO_PTP, 30 ), strBuilder );
            _SRCWriterHelper.AppendLine( string.Format( SRCFileStrings.Format_VelocityCP_Free, _SRCWriterHelper.GetFloatStringInvariantComma( container.Velocity_mps ) ), strBuilder );
            _SRCWriterHelper.AppendLine( string.Format( SRCFileStrings.Format_Acc_CP_BAS, 100 ), strBuilder );
            _SRCWriterHelper.AppendLine( string.Format( SRCFileStrings.Format_APO_CDIS, 10 ), strBuilder );
        }
        protected void GetStringBaseTool( SRCFileContainer container, StringBuilder strBuilder )
        {
            _SRCWriterHelper.AppendLine( string.Format( SRCFileStrings.Format_BASE, container.BaseIndex ), strBuilder );
            _SRCWriterHelper.AppendLine( string.Format( SRCFileStrings.Format_TOOL, container.ToolIndex ), strBuilder );
        }
        /// <summary>
        /// Indent is called after the declaration and its empty line, so with an indenting helper
        /// every following header line gets the deeper prefix.
        /// </summary>
        protected virtual void GetHeader( SRCFileContainer container, StringBuilder strBuilder )
        {
            GetDeclarationSection( container, strBuilder );
            _SRCWriterHelper.AppendEmptyLine( strBuilder );
            _SRCWriterHelper.Indent();
            StartInitializationSection( container, strBuilder );
            _SRCWriterHelper.AppendLine( _SRCWriterHelper.GetStringAdvance( container ), strBuilder );
            this.GetStringVelocity( container, strBuilder );
            this.GetStringBaseTool( container, strBuilder );
            _SRCWriterHelper.AppendLine( SRCFileStrings.ScanOff, strBuilder );
        }
        protected void GetFooter( StringBuilder strBuilder )
        {
            _SRCWriterHelper.AppendLine( SRCFileStrings.Footer, strBuilder );
        }
        protected virtual void GetPreMovementProgram( StringBuilder strBuilder )
        {
        }
        protected virtual void GetPostMovementProgram( StringBuilder strBuilder )
        {
        }
        /// <summary>
        /// GetMovementPoints is bracketed by Indent and Unindent. The Indent made inside GetHeader
        /// is not undone before the footer.
        /// </summary>
        protected virtual void WriteProgram( SRCFileContainer container, StringBuilder strBuilderToWrite )
        {
            GetHeader( container, strBuilderToWrite );
            _SRCWriterHelper.AppendEmptyLine( strBuilderToWrite );
            _SRCWriterHelper.Indent();
            GetMovementPoints( container, strBuilderToWrite );
            _SRCWriterHelper.Unindent();
            GetFooter( strBuilderToWrite );
        }

        /// <summary>
        /// The whole text is built before anything is written, so an exception while building (such
        /// as an empty raster) leaves the stream untouched. The StreamWriter is neither closed nor
        /// disposed, so streamToWrite stays open for the caller.
        /// </summary>
        public virtual void WriteSRCToStream( SRCFileContainer container, Stream streamToWrite )
        {
            StringBuilder strBuilder = new StringBuilder();
            this.WriteProgram( container, strBuilder );
            StreamWriter sw = new StreamWriter( streamToWrite ) { AutoFlush = true };
            sw.Write( strBuilder.ToString() );
            sw.Flush();
        }
        #endregion

        /// <summary>
        /// The one helper used by every writing step of this instance. Because it is public, a
        /// helper subclass with real indentation can be assigned before writing.
        /// </summary>
        public SRCWriterHelper _SRCWriterHelper = new SRCWriterHelper();
    }
    
}
