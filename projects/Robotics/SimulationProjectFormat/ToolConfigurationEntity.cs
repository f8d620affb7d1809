/*
 * Binds the part ToolConfiguration.xml to a project file path; all reading and writing is
 * inherited from PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class ToolConfigurationEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.ToolConfiguration.Value;

    public ToolConfigurationEntity( string rosPath )
      : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
