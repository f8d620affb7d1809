/*
 * Binds the part TransformedObject.stl to a project file path; all reading and writing is
 * inherited from PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class TransformedObjectEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.TransformedObject.Value;

    public TransformedObjectEntity( string rosPath ) : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
