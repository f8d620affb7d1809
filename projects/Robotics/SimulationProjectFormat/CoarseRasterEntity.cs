/*
 * Binds the part CoarseRaster.src to a project file path; all reading and writing is inherited
 * from PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class CoarseRasterEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.CoarseRaster.Value;

    public CoarseRasterEntity( string rosPath ) : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
