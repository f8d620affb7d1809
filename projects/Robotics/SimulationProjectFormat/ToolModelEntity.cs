/*
 * Binds the part ToolModel.stl to a project file path; all reading and writing is inherited from
 * PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class ToolModelEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.ToolModel.Value;

    public ToolModelEntity( string rosPath ) : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
