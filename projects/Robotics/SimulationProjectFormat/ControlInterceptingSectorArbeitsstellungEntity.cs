/*
 * Binds the part ControlInterceptingSectorArbeitsstellung.xml to a project file path, read and
 * written through PackageEntity.
 */
using System.Collections.Generic;

namespace SimulationProjectFormat
{
  public class ControlInterceptingSectorArbeitsstellungEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.InterceptingSectorA.Value;

    public ControlInterceptingSectorArbeitsstellungEntity( string rosPath )
      : base( rosPath )
    {
    }

    /// <summary>
    /// The entityPath list goes in front of the part name, so ["A"] yields the segments A and
    /// ControlInterceptingSectorArbeitsstellung.xml.
    /// </summary>
    public ControlInterceptingSectorArbeitsstellungEntity( string rosPath, List<string> entityPath )
      : base( rosPath, entityPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
