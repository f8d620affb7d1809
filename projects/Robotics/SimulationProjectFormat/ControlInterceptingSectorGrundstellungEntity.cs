/*
 * Binds the part ControlInterceptingSectorGrundstellung.xml to a project file path, read and
 * written through PackageEntity.
 */
using System.Collections.Generic;

namespace SimulationProjectFormat
{
  public class ControlInterceptingSectorGrundstellungEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.InterceptingSectorG.Value;

    public ControlInterceptingSectorGrundstellungEntity( string rosPath )
      : base( rosPath )
    {
    }

    /// <summary>
    /// The entityPath list goes in front of the part name, so ["A"] yields the segments A and
    /// ControlInterceptingSectorGrundstellung.xml.
    /// </summary>
    public ControlInterceptingSectorGrundstellungEntity( string rosPath, List<string> entityPath )
      : base( rosPath, entityPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
