/*
 * Package entity whose part name comes from the caller rather than from PartNamesCollection_ROS,
 * with optional path segments placed before it.
 */
using System.Collections.Generic;

namespace SimulationProjectFormat
{
  public class GeneralPackageEntity : PackageEntity
  {
    private readonly string _PName;

    public GeneralPackageEntity( string rosPath, string packageName ) : this( rosPath, packageName, new List<string>() )
    {
    }

    public GeneralPackageEntity( string rosPath, string packageName, List<string> entityPath )
      : base( rosPath )
    {
      // The base constructor first sets an empty segment list, and entityPath then replaces it.
      _PName = packageName;
      _EntityPathInsidePackage = entityPath;
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
