/*
 * Binds the part FineRaster.src to a project file path; all reading and writing is inherited from
 * PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class FineRasterEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.FineRaster.Value;

    public FineRasterEntity( string rosPath ) : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
