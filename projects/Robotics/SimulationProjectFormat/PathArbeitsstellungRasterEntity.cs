/*
 * Binds the part PathArbeitsstellungRaster.src, taken from the ARPath field, to a project file
 * path.
 */
using System.Collections.Generic;

namespace SimulationProjectFormat
{
  public class PathArbeitsstellungRasterEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.ARPath.Value;

    public PathArbeitsstellungRasterEntity( string rosPath )
      : base( rosPath )
    {
    }

    /// <summary>
    /// entityPath goes before the part name, so ["X"] yields the segments X and
    /// PathArbeitsstellungRaster.src.
    /// </summary>
    public PathArbeitsstellungRasterEntity( string rosPath, List<string> entityPath )
      : base( rosPath, entityPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
