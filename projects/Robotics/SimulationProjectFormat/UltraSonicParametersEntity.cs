/*
 * Binds the part UltraSonicParameters.xml to a project file path; all reading and writing is
 * inherited from PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class UltraSonicParametersEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.UltraSonicParameters.Value;

    public UltraSonicParametersEntity( string rosPath ) : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
