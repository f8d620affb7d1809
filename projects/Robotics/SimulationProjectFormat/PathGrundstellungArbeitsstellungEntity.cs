/*
 * Binds the part PathGrundstellungArbeitsstellung.src, taken from the GAPath field, to a project
 * file path.
 */
using System.Collections.Generic;

namespace SimulationProjectFormat
{
  public class PathGrundstellungArbeitsstellungEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.GAPath.Value;

    public PathGrundstellungArbeitsstellungEntity( string rosPath )
      : base( rosPath )
    {
    }

    /// <summary>
    /// entityPath goes before the part name, so ["X"] yields the segments X and
    /// PathGrundstellungArbeitsstellung.src.
    /// </summary>
    public PathGrundstellungArbeitsstellungEntity( string rosPath, List<string> entityPath )
      : base( rosPath, entityPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
