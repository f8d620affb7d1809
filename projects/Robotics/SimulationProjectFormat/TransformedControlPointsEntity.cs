/*
 * Binds the part TransformedControlPoints.xml to a project file path; all reading and writing is
 * inherited from PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class TransformedControlPointsEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.TransformedControlPoints.Value;

    public TransformedControlPointsEntity( string rosPath ) : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
