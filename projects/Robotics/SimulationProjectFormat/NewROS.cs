/*
 * Opens one project by its path and exposes each of its parts as a typed PackageEntity. The
 * constructor stores the path, and Init creates one entity per part. Each entity is both assigned
 * to its property and added to a private list. Dispose later walks that list to release the stream
 * each entity may have cached, then drops the list. After that, a second Dispose returns at once.
 */
using System;
using System.Collections.Generic;

namespace SimulationProjectFormat
{
  public class NewROS : IDisposable
  {
    #region Current ROS paths

    /// <summary>
    /// Set only by the constructor, and the same path is also handed to every entity that Init
    /// creates.
    /// </summary>
    public string RosPath { get; private set; }

    #endregion

    #region packages

    /// <summary>
    /// Holds the entities Init created, in creation order, and Dispose works only from this list.
    /// An entity assigned later through a property setter is not in it and is not disposed here,
    /// while the replaced one still is. The list is null after Dispose.
    /// </summary>
    List<PackageEntity> _ROSPackages = null;

    /// <summary>
    /// Each property holds the entity Init made for it until a caller assigns another. Assigning a
    /// new one does not update _ROSPackages.
    /// </summary>
    public OriginalObjectEntity OriginalObject { get; set; }
    public ToolModelEntity ToolModel { get; set; }
    public TransformedObjectEntity TransformedObject { get; set; }
    public TransformationInputEntity TransformationInput { get; set; }
    public TransformedControlPointsEntity TransformedControlPoints { get; set; }
    public OriginalControlPointsEntity OriginalControlPoints { get; set; }
    public TransformationPointsEntity TransformationPoints { get; set; }
    public UltraSonicParametersEntity UltraSonicParameters { get; set; }
    public MeshEntity Mesh { get; set; }
    public CoarseRasterEntity CoarseRaster { get; set; }
    public FineRasterEntity FineRaster { get; set; }
    public VisualRasterEntity VisualRaster { get; set; }
    public CommentEntity Comment { get; set; }
    public RasterCharacteristicsEntity RasterCharacteristics { get; set; }
    public PathGrundstellungArbeitsstellungEntity PathGrundstellungArbeitsstellung { get; set; }
    public PathArbeitsstellungRasterEntity PathArbeitsstellungRaster { get; set; }
    public PathArbeitsstellungSensortauschEntity PathArbeitsstellungSensortausch { get; set; }
    public ControlInterceptingSectorGrundstellungEntity ControlInterceptingSectorGrundstellung { get; set; }
    public ControlInterceptingSectorArbeitsstellungEntity ControlInterceptingSectorArbeitsstellung { get; set; }
    public RobotParametersEntity RobotParameters { get; set; }
    public ToolParametersEntity ToolParameters { get; set; }
    public ToolConfigurationEntity ToolConfiguration { get; set; }

    #endregion
    public NewROS( string rosPath )
    {
      RosPath = rosPath;
      // Init runs only here, so each NewROS addresses exactly one rosPath for its whole life.
      Init( rosPath );
    }

    /// <summary>
    /// Creates 22 entities, each through its single-argument constructor. Each one therefore has an
    /// empty segment list, and its part path is just its part name, e.g. Mesh.xml for Mesh.
    /// </summary>
    private void Init( string rosPath )
    {
      // The entity constructors only store fields and open no stream, so building them touches
      // nothing in the project file.
      _ROSPackages = new List<PackageEntity>();
      _ROSPackages.Add( OriginalObject = new OriginalObjectEntity( rosPath ) );
      _ROSPackages.Add( ToolModel = new ToolModelEntity( rosPath ) );
      _ROSPackages.Add( TransformedObject = new TransformedObjectEntity( rosPath ) );
      _ROSPackages.Add( TransformationInput = new TransformationInputEntity( rosPath ) );
      _ROSPackages.Add( TransformedControlPoints = new TransformedControlPointsEntity( rosPath ) );
      _ROSPackages.Add( OriginalControlPoints = new OriginalControlPointsEntity( rosPath ) );
      _ROSPackages.Add( TransformationPoints = new TransformationPointsEntity( rosPath ) );
      _ROSPackages.Add( UltraSonicParameters = new UltraSonicParametersEntity( rosPath ) );
      _ROSPackages.Add( Mesh = new MeshEntity( rosPath ) );
      _ROSPackages.Add( CoarseRaster = new CoarseRasterEntity( rosPath ) );
      _ROSPackages.Add( FineRaster = new FineRasterEntity( rosPath ) );
      _ROSPackages.Add( VisualRaster = new VisualRasterEntity( rosPath ) );
      _ROSPackages.Add( Comment = new CommentEntity( rosPath ) );
      _ROSPackages.Add( RasterCharacteristics = new RasterCharacteristicsEntity( rosPath ) );
      _ROSPackages.Add( PathGrundstellungArbeitsstellung = new PathGrundstellungArbeitsstellungEntity( rosPath ) );
      _ROSPackages.Add( PathArbeitsstellungRaster = new PathArbeitsstellungRasterEntity( rosPath ) );
      _ROSPackages.Add( PathArbeitsstellungSensortausch = new PathArbeitsstellungSensortauschEntity( rosPath ) );
      _ROSPackages.Add( ControlInterceptingSectorGrundstellung = new ControlInterceptingSectorGrundstellungEntity( rosPath ) );
      _ROSPackages.Add( ControlInterceptingSectorArbeitsstellung = new ControlInterceptingSectorArbeitsstellungEntity( rosPath ) );
      _ROSPackages.Add( RobotParameters = new RobotParametersEntity( rosPath ) );
      _ROSPackages.Add( ToolParameters = new ToolParametersEntity( rosPath ) );
      _ROSPackages.Add( ToolConfiguration = new ToolConfigurationEntity( rosPath ) );
    }

    /// <summary>
    /// Disposing an entity only closes the stream it cached, if any. The list is then emptied and
    /// set to null.
    /// </summary>
    public void Dispose()
    {
      // Makes repeated Dispose calls return without work, because the first call leaves the list
      // null.
      if( _ROSPackages == null )
        return;
      for( int i = 0; i < _ROSPackages.Count; i++ )
      {
        PackageEntity packageEntity = _ROSPackages[i];
        if( packageEntity != null )
          packageEntity.Dispose();
      }
      _ROSPackages.Clear();
      _ROSPackages = null;
    }
  }
}
