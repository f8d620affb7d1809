/*
 * Binds the part PathArbeitsstellungSensortausch.src, taken from the ASPath field, to a project
 * file path.
 */
using System.Collections.Generic;

namespace SimulationProjectFormat
{
  public class PathArbeitsstellungSensortauschEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.ASPath.Value;

    public PathArbeitsstellungSensortauschEntity( string rosPath )
      : base( rosPath )
    {
    }

    /// <summary>
    /// entityPath goes before the part name, so ["X"] yields the segments X and
    /// PathArbeitsstellungSensortausch.src.
    /// </summary>
    public PathArbeitsstellungSensortauschEntity( string rosPath, List<string> entityPath )
      : base( rosPath, entityPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
