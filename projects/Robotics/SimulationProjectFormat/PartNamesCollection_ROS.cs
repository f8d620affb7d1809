/*
 * Fixed table of part names. Each fixed entity class stores one field's Value as its PName, so
 * these strings form the last segment of that entity's part path inside a project.
 */
namespace SimulationProjectFormat
{
  public sealed class PartNamesCollection_ROS
  {
    /// <summary>
    /// Value gives name.extension, here OriginalObject.stl. Changing a string here changes which
    /// part every existing entity of that type addresses.
    /// </summary>
    public static readonly PartName OriginalObject = new PartName( "OriginalObject", "stl" );
    public static readonly PartName ToolModel = new PartName( "ToolModel", "stl" );
    public static readonly PartName TransformedObject = new PartName( "TransformedObject", "stl" );
    public static readonly PartName TransformationInput = new PartName( "TransformationInput", "xml" );
    public static readonly PartName OriginalControlPoints = new PartName( "OriginalControlPoints", "xml" );
    public static readonly PartName TransformedControlPoints = new PartName( "TransformedControlPoints", "xml" );
    public static readonly PartName TransformationPoints = new PartName( "TransformationPoints", "xml" );
    public static readonly PartName UltraSonicParameters = new PartName( "UltraSonicParameters", "xml" );
    public static readonly PartName Mesh = new PartName( "Mesh", "xml" );
    /// <summary>
    /// The three raster parts, like the three path parts below, use the src extension.
    /// </summary>
    public static readonly PartName CoarseRaster = new PartName( "CoarseRaster", "src" );
    public static readonly PartName FineRaster = new PartName( "FineRaster", "src" );
    public static readonly PartName VisualRaster = new PartName( "VisualRaster", "src" );
    /// <summary>
    /// Comment is the only part with the txt extension.
    /// </summary>
    public static readonly PartName Comment = new PartName( "Comment", "txt" );
    public static readonly PartName RasterCharacteristics = new PartName( "RasterCharacteristics", "xml" );
    /// <summary>
    /// The field names GAPath, ARPath and ASPath differ from their part names, and the Path… entity
    /// classes read them by these field names.
    /// </summary>
    public static readonly PartName GAPath = new PartName( "PathGrundstellungArbeitsstellung", "src" );
    public static readonly PartName ARPath = new PartName( "PathArbeitsstellungRaster", "src" );
    public static readonly PartName ASPath = new PartName( "PathArbeitsstellungSensortausch", "src" );
    public static readonly PartName InterceptingSectorG = new PartName( "ControlInterceptingSectorGrundstellung", "xml" );
    public static readonly PartName InterceptingSectorA = new PartName( "ControlInterceptingSectorArbeitsstellung", "xml" );
    public static readonly PartName RobotParameters = new PartName( "RobotParameters", "xml" );
    public static readonly PartName ToolParameters = new PartName( "ToolParameters", "xml" );
    public static readonly PartName ToolConfiguration = new PartName( "ToolConfiguration", "xml" );
  }
}
