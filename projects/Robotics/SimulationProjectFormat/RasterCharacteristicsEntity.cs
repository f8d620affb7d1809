/*
 * Binds the part RasterCharacteristics.xml to a project file path; all reading and writing is
 * inherited from PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class RasterCharacteristicsEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.RasterCharacteristics.Value;

    public RasterCharacteristicsEntity( string rosPath )
      : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
