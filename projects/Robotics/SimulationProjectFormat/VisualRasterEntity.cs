/*
 * Binds the part VisualRaster.src to a project file path; all reading and writing is inherited
 * from PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class VisualRasterEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.VisualRaster.Value;

    public VisualRasterEntity( string rosPath ) : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
