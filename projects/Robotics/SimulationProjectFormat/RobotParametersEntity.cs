/*
 * Binds the part RobotParameters.xml to a project file path; all reading and writing is inherited
 * from PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class RobotParametersEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.RobotParameters.Value;

    public RobotParametersEntity( string rosPath )
      : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
