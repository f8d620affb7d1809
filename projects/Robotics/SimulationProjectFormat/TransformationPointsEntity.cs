/*
 * Binds the part TransformationPoints.xml to a project file path; all reading and writing is
 * inherited from PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class TransformationPointsEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.TransformationPoints.Value;

    public TransformationPointsEntity( string rosPath ) : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
