using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CommonUtilities;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using SRCReaderWriter.Writer;
using System.Globalization;

namespace SRCReaderWriter
{
    #region FormCells
    /// <summary>
    /// Class for extracting coordinates, put in LANDALIA format like {X 1.0, Y1.0}
    /// </summary>
    public static class RobotCoordinatesConverter
    {
        private static string CartesianMatching = string.Format( BaseMatchingFormat, "[XYZABC][^0-9]" );
        private static string JointsMatching = string.Format( BaseMatchingFormat, "[aA][0-9]" );
        private static string FrameMatching = string.Format( BaseMatchingFormat, "[XYZABCST][^0-9]" );
        private const string BaseMatchingFormat = "(\\s*{0}\\s*([-+]?[0-9]+\\.?[0-9]*[eE]?[-+]?[0-9]*),?)+";
        
        /// <summary>
        /// The usual float.Parse(float.TryParse) does not detect the invariant culture, so we need to use InvariantCulture directly.
        /// </summary>
        public static float ParseFloat( string str )
        {
            string separator = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
            float floatValue;
            if ( float.TryParse( str.Replace( ".", separator ).Replace( ",", separator ), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out floatValue ) )
                return floatValue;
            return 0f;
        }


        private static float[] GetArrayFromMatch( Match m )
        {
            CaptureCollection captures = m.Groups[ 2 ].Captures;
            float[] coordinates = new float[ captures.Count ];
            for ( int i = 0 ; i < coordinates.Length ; i++ )
            {
                coordinates[ i ] = ParseFloat( captures[ i ].Value );
            }
            return coordinates;
        }
        /// <summary>
        /// parse the given string containing frame coordinates like {X 1.0, Y1.0, ... }, instantiate an OrientedPoint
        /// </summary>
        /// <returns>the parsed frame, if given string(* strToParse *) is empty or not containing coordinates, then return null</returns>
        public static OrientedPoint GetOrientedPointFromLANDALIAString( string strToParse )
        {
            if ( string.IsNullOrWhiteSpace(strToParse) )
                return null;
            Match m = Regex.Match( strToParse, CartesianMatching );
            if ( m.Groups.Count >= 3 )
            {
                return new OrientedPoint( GetArrayFromMatch( m ) );
            }
            return null;
        }
        /// <summary>
        /// parse the given string containing frame coordinates like {X 1.0, Y1.0, ... }, instantiate a RobotFrame
        /// </summary>
        /// <returns>the parsed frame, if given string(* strToParse *) is empty or not containing coordinates, then return null</returns>
        public static RobotFrame GetFrameFromLANDALIAString( string strToParse )
        {
            if ( string.IsNullOrWhiteSpace( strToParse ) )
                return null;
            Match m = Regex.Match( strToParse, FrameMatching );
            if ( m.Groups.Count >= 3 )
                return new RobotFrame( GetArrayFromMatch( m ) );
            return null;
        }
        /// <summary>
        /// parse the given string containing joint coordinates like {A1 10.0, A2 20.0, ... }, return the joint values
        /// </summary>
        /// <returns>the parsed joints, if given string(* strToParse *) is empty or not containing coordinates, then return null</returns>
        public static float[] GetJointsFromLANDALIAString( string strToParse )
        {
            if ( string.IsNullOrWhiteSpace( strToParse ) )
                return null;
            Match m = Regex.Match( strToParse, JointsMatching );
            if ( m.Groups.Count >= 3 )
            {
                return GetArrayFromMatch( m );
            }
            return null;
        }
    }
    #endregion

    #region SRCFile
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class SRCFileStrings
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SRCFileStrings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SRCReaderWriter.SRCFileStrings", typeof(SRCFileStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }


        public static string CommentInitialization
        {
            get
            {
                return ResourceManager.GetString("CommentInitialization", resourceCulture);
            }
        }

        public static string Footer
        {
            get
            {
                return ResourceManager.GetString("Footer", resourceCulture);
            }
        }

        public static string Format_Acc_CP_BAS
        {
            get
            {
                return ResourceManager.GetString("Format_Acc_CP_BAS", resourceCulture);
            }
        }

        public static string Format_Acc_CP_Free
        {
            get
            {
                return ResourceManager.GetString("Format_Acc_CP_Free", resourceCulture);
            }
        }

        public static string Format_Acc_PTP
        {
            get
            {
                return ResourceManager.GetString("Format_Acc_PTP", resourceCulture);
            }
        }

        public static string Format_Advance
        {
            get
            {
                return ResourceManager.GetString("Format_Advance", resourceCulture);
            }
        }

        public static string Format_APO_CDIS
        {
            get
            {
                return ResourceManager.GetString("Format_APO_CDIS", resourceCulture);
            }
        }

        public static string Format_APO_PTP
        {
            get
            {
                return ResourceManager.GetString("Format_APO_PTP", resourceCulture);
            }
        }

        public static string Format_BASE
        {
            get
            {
                return ResourceManager.GetString("Format_BASE", resourceCulture);
            }
        }

        public static string Format_COMMENT_NEW_SCAN_LINE
        {
            get
            {
                return ResourceManager.GetString("Format_COMMENT_NEW_SCAN_LINE", resourceCulture);
            }
        }

        public static string FORMAT_JOINTS_PTP
        {
            get
            {
                return ResourceManager.GetString("FORMAT_JOINTS_PTP", resourceCulture);
            }
        }

        public static string FORMAT_POINT_LIN
        {
            get
            {
                return ResourceManager.GetString("FORMAT_POINT_LIN", resourceCulture);
            }
        }

        public static string FORMAT_POINT_LIN_CDIS
        {
            get
            {
                return ResourceManager.GetString("FORMAT_POINT_LIN_CDIS", resourceCulture);
            }
        }

        public static string FORMAT_POINT_PTP
        {
            get
            {
                return ResourceManager.GetString("FORMAT_POINT_PTP", resourceCulture);
            }
        }

        public static string FORMAT_POINT_SLIN
        {
            get
            {
                return ResourceManager.GetString("FORMAT_POINT_SLIN", resourceCulture);
            }
        }

        public static string FORMAT_POINT_SPL
        {
            get
            {
                return ResourceManager.GetString("FORMAT_POINT_SPL", resourceCulture);
            }
        }

        public static string Format_ProgramName
        {
            get
            {
                return ResourceManager.GetString("Format_ProgramName", resourceCulture);
            }
        }

        public static string FORMAT_SPLINE_BLOCK_BEGIN
        {
            get
            {
                return ResourceManager.GetString("FORMAT_SPLINE_BLOCK_BEGIN", resourceCulture);
            }
        }

        public static string FORMAT_SPLINE_BLOCK_END
        {
            get
            {
                return ResourceManager.GetString("FORMAT_SPLINE_BLOCK_END", resourceCulture);
            }
        }

        public static string Format_TOOL
        {
            get
            {
                return ResourceManager.GetString("Format_TOOL", resourceCulture);
            }
        }

        public static string Format_TRIGGER_NEW_SCAN_LINE
        {
            get
            {
                return ResourceManager.GetString("Format_TRIGGER_NEW_SCAN_LINE", resourceCulture);
            }
        }

        public static string Format_TRIGGER_WHEN_PATH_SEN_PINT
        {
            get
            {
                return ResourceManager.GetString("Format_TRIGGER_WHEN_PATH_SEN_PINT", resourceCulture);
            }
        }

        public static string Format_VelocityCP_BAS
        {
            get
            {
                return ResourceManager.GetString("Format_VelocityCP_BAS", resourceCulture);
            }
        }

        public static string Format_VelocityCP_Free
        {
            get
            {
                return ResourceManager.GetString("Format_VelocityCP_Free", resourceCulture);
            }
        }

        public static string Format_VelocityPTP_BAS
        {
            get
            {
                return ResourceManager.GetString("Format_VelocityPTP_BAS", resourceCulture);
            }
        }

        public static string FSDScanStart
        {
            get
            {
                return ResourceManager.GetString("FSDScanStart", resourceCulture);
            }
        }

        public static string FSDScanStop
        {
            get
            {
                return ResourceManager.GetString("FSDScanStop", resourceCulture);
            }
        }

        public static string FSDSetGPR
        {
            get
            {
                return ResourceManager.GetString("FSDSetGPR", resourceCulture);
            }
        }

        public static string Initializing_ACC_ORI1
        {
            get
            {
                return ResourceManager.GetString("Initializing_ACC_ORI1", resourceCulture);
            }
        }

        public static string Initializing_ACC_ORI2
        {
            get
            {
                return ResourceManager.GetString("Initializing_ACC_ORI2", resourceCulture);
            }
        }

        public static string Initializing_BAS
        {
            get
            {
                return ResourceManager.GetString("Initializing_BAS", resourceCulture);
            }
        }

        public static string Initializing_VEL_ORI1
        {
            get
            {
                return ResourceManager.GetString("Initializing_VEL_ORI1", resourceCulture);
            }
        }

        public static string Initializing_VEL_ORI2
        {
            get
            {
                return ResourceManager.GetString("Initializing_VEL_ORI2", resourceCulture);
            }
        }

        public static string PTP_POS_ACT
        {
            get
            {
                return ResourceManager.GetString("PTP_POS_ACT", resourceCulture);
            }
        }

        public static string ScanOff
        {
            get
            {
                return ResourceManager.GetString("ScanOff", resourceCulture);
            }
        }

        public static string ScanOn
        {
            get
            {
                return ResourceManager.GetString("ScanOn", resourceCulture);
            }
        }

        public static string SEN_PINT
        {
            get
            {
                return ResourceManager.GetString("SEN_PINT", resourceCulture);
            }
        }

    }

    /// <summary>
    /// Class to describe 6 joints position, in degree
    /// </summary>
    public class JointsPosition : OrientedPoint
    {
        public JointsPosition()
        {
        }

        public JointsPosition( JointsPosition copyFrom )
        {
            if ( copyFrom != null )
                for ( int i = 0; i < 6; i++ )
                    this[ i ] = copyFrom[ i ];
        }

        public JointsPosition( float[] joints )
        {
            if ( joints != null && joints.Length >= 6 )
            {
                for ( int i = 0 ; i < 6 ; i++ )
                    this[ i ] = joints[ i ];
            }
        }

        public float A1
        {
            get
            {
                return this[ 0 ];
            }
            set
            {
                this[ 0 ] = value;
            }
        }
        public float A2
        {
            get
            {
                return this[ 1 ];
            }
            set
            {
                this[ 1 ] = value;
            }
        }
        public float A3
        {
            get
            {
                return this[ 2 ];
            }
            set
            {
                this[ 2 ] = value;
            }
        }
        public float A4
        {
            get
            {
                return this[ 3 ];
            }
            set
            {
                this[ 3 ] = value;
            }
        }
        public float A5
        {
            get
            {
                return this[ 4 ];
            }
            set
            {
                this[ 4 ] = value;
            }
        }
        public float A6
        {
            get
            {
                return this[ 5 ];
            }
            set
            {
                this[ 5 ] = value;
            }
        }
        public override OrientedPoint DeepCopy()
        {
            return new JointsPosition( this );
        }
    }

    /// <summary>
    /// contains a frame, which, being orientation vector {X, Y, Z, A, B, C} is also can contain integer S and T coordinates
    /// </summary>
    public class RobotFrame : OrientedPoint
    {
        public int S = -1;
        public int T = -1;
        public bool IsCDIS = true;
        public bool IsPTP = true;

        public RobotFrame()
        {
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        ///  /// <param name="frameFrom">Frame from which to copy the coordinates</param>
        public RobotFrame( OrientedPoint frameFrom )
        {
            if ( frameFrom == null )
                return;
            for ( int i = 0 ; i < 6 ; i++ )
                this[ i ] = frameFrom[ i ];
        }
        public RobotFrame( RobotFrame frameFrom )
        {
            if ( frameFrom == null )
                return;
            for ( int i = 0 ; i < 8 ; i++ )
            {
                this[ i ] = frameFrom[ i ];
            }
            this.IsCDIS = frameFrom.IsCDIS;
            this.IsPTP = frameFrom.IsPTP;
        }
        public RobotFrame( params float[] coordinates ) : base( coordinates )
        {
            if ( coordinates != null && coordinates.Length >= 8 )
            {
                for ( int i = 6 ; i < 8 ; i++ )
                {
                    this[ i ] = (float)(int)( coordinates[ i ] );
                }
            }
        }

        /// <summary>
        /// accesses S or T coordinates with indexes 6 or 7
        /// </summary>
        public override float this[int i]
        {
            set
            {
                switch ( i )
                {
                    case 6:
                        S = (int)value;
                        return;
                    case 7:
                        T = (int)value;
                        return;
                    default:
                        base[ i ] = value;
                        return;
                }
            }
            get
            {
                switch ( i )
                {
                    case 6:
                        return S;
                    case 7:
                        return T;
                    default:
                        return base[ i ];
                }
            }
        }
      
        /// <summary>
        /// adds two robot frames
        /// </summary>
        /// <returns>the sum of two frames, or null if one of members not initialized</returns>
        public static RobotFrame operator +( RobotFrame a, RobotFrame b )
        {
            if ( a == null || b == null )
                return null;
            return new RobotFrame( a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.A + b.A, a.B + b.B, a.C + b.C );
        }

        /// <summary>
        /// subtracts two robot frames 
        /// </summary>
        /// <returns>the subtraction of two frames, or null if one of members not initialized</returns>
        public static RobotFrame operator -( RobotFrame a, RobotFrame b )
        {
            if ( a == null || b == null )
                return null;
            return a + ( -b );
        }

        /// <summary>
        /// revert frame's orientation
        /// </summary>
        /// <returns>the frame that has reverted frame, or null if frame not initialized</returns>
        public static RobotFrame operator -( RobotFrame a )
        {
            if ( a == null )
                return null;
            return new RobotFrame( new float[] { -a.X, -a.Y, -a.Z, -a.A, -a.B, -a.C } );
        }

        /// <summary>
        /// multiplies all frame's coordinates by multiplier
        /// </summary>
        /// <param name="mult">
        /// coefficient to multiply by
        /// </param>
        /// <returns>
        /// the frame that has multiplied coordinates by mult, or null if frame not initialized
        /// </returns>
        public static RobotFrame operator *( RobotFrame a, float mult )
        {
            if ( a == null )
                return null;
            return new RobotFrame( a.X * mult, a.Y * mult, a.Z * mult, a.A * mult, a.B * mult, a.C * mult );
        }

        public override OrientedPoint DeepCopy()
        {
            return new RobotFrame( this );
        }

        public override string ToString()
        {
            return string.Format( "X {0},Y {1},Z {2},A {3},B {4},C {5},S {6},T {7}", X, Y, Z, A, B, C, S, T );
        }
    }
    
    /// <summary>
    /// contains a robot coordinate and it's corresponding orientation
    /// </summary>
    public class RobotComplexPosition
    {
        /// <summary>
        /// frame like, actual point
        /// </summary>
        public JointsPosition Joints
        {
            get;
            set;
        }

        /// <summary>
        /// frame in ABS coordinate system, orientation of the robot
        /// </summary>
        public RobotFrame Frame
        {
            get;
            set;
        }
    }

   
    /// <summary>
    /// class to contain simplified present robot file, used in ScanningRoboticsIO project
    /// </summary>
    public class SRCFileContainer
    {
        private List<List<OrientedPoint>> _FramesRaster;
        /// <summary>
        /// Description of _FramesRaster dimensions, Value.X is the point count of the longest line, Value.Y is line count
        /// </summary>
        private Point? _RasterDimensions;
        private List<OrientedPoint> _PlainFramesRaster;

        public SRCFileContainer()
        {
            this.FramesRaster = new List<List<OrientedPoint>>();
            this.RobotPath = new List<OrientedPoint>();
        }

        public SRCFileContainer( SRCFileContainer containerFrom ) : this()
        {
            if ( containerFrom == null )
                return;
            this.ProgramName = containerFrom.ProgramName;
            this.Advance = containerFrom.Advance;
            this.Velocity_mps = containerFrom.Velocity_mps;
            this.Velocity_pcnt = containerFrom.Velocity_pcnt;
            this.BaseIndex = containerFrom.BaseIndex;
            this.ToolIndex = containerFrom.ToolIndex;
            this.FramesRaster =
                ( from list in containerFrom.FramesRaster select
                   list.Select( fr =>
                    {
                        if ( fr == null )
                            return null;
                        if ( fr is RobotFrame )
                            return new RobotFrame( fr as RobotFrame );
                        if ( fr is JointsPosition )
                            return new JointsPosition( fr as JointsPosition );
                        return new OrientedPoint( fr );
                    } ).ToList() ).ToList(); // deep copy
            this.RobotPath = ( from fr in containerFrom.RobotPath select fr.DeepCopy() ).ToList();
        }

        /// <summary>
        /// name of program, used as a .SCR extension
        /// </summary>
        public string ProgramName
        {
            get;
            set;
        }

        /// <summary>
        /// variable to sign Advance parameter in .SRC file, value between 0 and 5, depending on the robot control deck version
        /// </summary>
        private int _Advance = 2;
        public int Advance
        {
            get
            {
                return _Advance;
            }
            set
            {
                _Advance = value;
            }
        }

        /// <summary>
        /// velocity of TCP on optimal lines meters per second
        /// </summary>
        private float _Velocity_mps = 0.01F;
        public float Velocity_mps
        {
            get
            {
                return _Velocity_mps;
            }
            set
            {
                _Velocity_mps = value;
            }
        }

        /// <summary>
        /// velocity of TCP on PTP movements, percent 
        /// </summary>
        private float _Velocity_pcnt = 10F;
        public float Velocity_pcnt
        {
            get
            {
                return _Velocity_pcnt;
            }
            set
            {
                _Velocity_pcnt = value;
            }
        }

        /// <summary>
        /// Coordinate system index in the $NUM_FIX_T array in the LANDALIA robot
        /// </summary>
        private int _BaseIndex = 1;
        public int BaseIndex
        {
            get
            {
                return _BaseIndex;
            }
            set
            {
                _BaseIndex = value;
            }
        }

        /// <summary>
        /// tool coordinate index in the same system, $NUM_FIX_T in the LANDALIA robot
        /// </summary>
        private int _ToolIndex = 1;
        public int ToolIndex
        {
            get
            {
                return _ToolIndex;
            }
            set
            {
                _ToolIndex = value;
            }
        }

        public List<List<OrientedPoint>> FramesRaster
        {
            get
            {
                return this._FramesRaster;
            }
            set
            {
                this._FramesRaster = value;
                this._PlainFramesRaster = null;
                this._RasterDimensions = null;
                this._OrientedPoints = null;
            }
        }

        public void GetRasterDimensions( out int scanCount, out int indexCount )
        {
            if ( this._RasterDimensions == null )
            {
                int maxCount = FramesRaster != null && FramesRaster.Count > 0 ? FramesRaster.Select( list => list.Count ).Max() : 0;
                int fullCount = FramesRaster != null ? FramesRaster.Count : 0;
                this._RasterDimensions = new Point( maxCount, fullCount );
            }
            scanCount = this._RasterDimensions.Value.X;
            indexCount = this._RasterDimensions.Value.Y;
        }

        public List<OrientedPoint> PlainFramesRaster
        {
            get
            {
                if ( this._PlainFramesRaster != null && this._PlainFramesRaster.Count > 0 )
                    return this._PlainFramesRaster;
                if ( this.FramesRaster == null )
                    return null;
                List<OrientedPoint> result = new List<OrientedPoint>();
                foreach ( var scanLine in this.FramesRaster )
                {
                    result.AddRange( scanLine );
                }
                return this._PlainFramesRaster = result;
            }
        }
        public List<OrientedPoint> RobotPath
        {
            get;
            set;
        }

        [Obsolete( "Combine with PlainFramesRaster" )]
        public List<List<OrientedPoint>> OrientedPoints
        {
            get
            {
                return this._OrientedPoints ?? (this._OrientedPoints = ( from line in this.FramesRaster select ( from fr in line select fr ).ToList() ).ToList());
            }
        }
        private List<List<OrientedPoint>> _OrientedPoints;
    }
    #endregion

}
