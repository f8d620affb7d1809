/*
 * Binds the part Mesh.xml to a project file path; all reading and writing is inherited from
 * PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class MeshEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.Mesh.Value;

    public MeshEntity( string rosPath )
      : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
