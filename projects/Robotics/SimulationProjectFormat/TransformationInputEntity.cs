/*
 * Binds the part TransformationInput.xml to a project file path; all reading and writing is
 * inherited from PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class TransformationInputEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.TransformationInput.Value;

    public TransformationInputEntity( string rosPath ) : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
