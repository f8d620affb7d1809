namespace SimulationProjectFormat
{
  public class OriginalObjectEntity : PackageEntity
  {
    /// <summary>
    /// Set before the base constructor runs; resolves to "OriginalObject.stl".
    /// </summary>
    private readonly string _PName = PartNamesCollection_ROS.OriginalObject.Value;

    public OriginalObjectEntity( string rosPath )
      : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
