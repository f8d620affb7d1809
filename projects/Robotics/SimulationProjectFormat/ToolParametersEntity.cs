/*
 * Binds the part ToolParameters.xml to a project file path; all reading and writing is inherited
 * from PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class ToolParametersEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.ToolParameters.Value;

    public ToolParametersEntity( string rosPath )
      : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
