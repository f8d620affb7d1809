namespace SimulationProjectFormat
{
  public class OriginalControlPointsEntity : PackageEntity
  {
    /// <summary>
    /// Initialized before base( rosPath ) runs; resolves to "OriginalControlPoints.xml".
    /// </summary>
    private string _PName = PartNamesCollection_ROS.OriginalControlPoints.Value;

    public OriginalControlPointsEntity( string rosPath ) : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
