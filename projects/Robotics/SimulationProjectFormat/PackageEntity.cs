/*
 * Base for the project-part entities. It pairs a project path with a list of path segments and a
 * part name from PName, and passes the resulting address to PackageReaderWriter for each stream,
 * string, file or object read and write. GetEntityPathInsidePackage rebuilds the segment array on
 * every call, so a change to EntityPathInsidePackage applies from the next operation. Each entity
 * caches one stream from GetStream and reuses it while it still fits the request; Dispose releases
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FileOperations;

namespace SimulationProjectFormat
{
  public abstract class PackageEntity : IDisposable
  {
    /// <summary>
    /// Segments placed before PName in the part path, empty by default. The list is held by
    /// reference, so a caller's later edits to it change the path.
    /// </summary>
    protected List<string> _EntityPathInsidePackage;
    public virtual List<string> EntityPathInsidePackage
    {
      get { return _EntityPathInsidePackage; }
      set { _EntityPathInsidePackage = value; }
    }

    public abstract string PName { get; }

    private string RosPath { get; set; }

    #region Constructors

    protected PackageEntity( string rosPath ) : this( rosPath, new List<string>() )
    {
    }

    protected PackageEntity( string rosPath, List<string> entityPath )
    {
      RosPath = rosPath;
      _EntityPathInsidePackage = entityPath;
    }

    #endregion

    #region public methods

    private void Delete()
    {
      PackageReaderWriter.DeletePart( RosPath, GetEntityPathInsidePackage() );
    }

    System.IO.Stream _PackageStream = null;

    public Stream GetStream( bool writePermissionRequired = false )
    {
      // Reopens when nothing is cached, when the cached stream is closed or unreadable, or when
      // write access is requested and the cached stream lacks it. A read-only request reuses a
      // writable stream.
      if( null == _PackageStream
        || !_PackageStream.CanRead
        || ( writePermissionRequired && !_PackageStream.CanWrite ) )
      {
        if( null != _PackageStream )
          _PackageStream.Dispose();
        _PackageStream = PackageReaderWriter.GetStreamFromPackage( RosPath,
          writePermissionRequired,
          GetEntityPathInsidePackage() );
      }
      return _PackageStream;
    }

    public void SaveStream( Stream stream )
    {
      if( null != stream )
        stream.Position = 0;
      PackageReaderWriter.WriteStreamToPackage( RosPath, stream, GetEntityPathInsidePackage() );
    }

    public string ReadContentAsString()
    {
      using( MemoryStream outputStream = new MemoryStream() )
      {
        Stream inputStream = GetStream();
        // A null stream from the package yields an empty string instead of an exception.
        if( null == inputStream )
          return string.Empty;
        inputStream.CopyTo( outputStream );
        string res = GetString( outputStream.ToArray() );
        // This closes the cached stream, which leaves CanRead false, so the next GetStream opens a
        // new one.
        inputStream.Close();
        return res;
      }
    }

    public void WriteContentAsString( string content )
    {
      // Null or empty content writes nothing, leaving any existing part unchanged.
      if( string.IsNullOrEmpty( content ) )
        return;
      using( System.IO.MemoryStream ms = new System.IO.MemoryStream( GetBytes( content ) ) )
      {
        SaveStream( ms );
      }
    }

    #endregion

    #region protected methods

    /// <summary>
    /// Copies the segments and appends PName, so ["A","B"] with PName Mesh.xml gives
    /// ["A","B","Mesh.xml"]. The stored list itself is not modified.
    /// </summary>
    protected string[] GetEntityPathInsidePackage()
    {
      string[] pathParts = EntityPathInsidePackage.ToArray();
      Array.Resize( ref pathParts, pathParts.Length + 1 );
      pathParts[pathParts.Length - 1] = this.PName;
      return pathParts;
    }

    #endregion

    #region private methods

    /// <summary>
    /// Copies the string's UTF-16 code units as raw bytes in machine byte order, two per char and
    /// with no byte order mark, so "Hi" becomes 4 bytes. GetString reverses this.
    /// </summary>
    private byte[] GetBytes( string str )
    {
      byte[] bytes = new byte[str.Length * sizeof( char )];
      Buffer.BlockCopy( str.ToCharArray(), 0, bytes, 0, bytes.Length );

      return bytes;
    }

    private string GetString( byte[] bytes )
    {
      char[] chars = new char[bytes.Length / sizeof( char )];
      Buffer.BlockCopy( bytes, 0, chars, 0, bytes.Length );

      return new string( chars );
    }

    #endregion

    #region file/object repr

    public string LoadFileFromPackage()
    {
      return PackageReaderWriter.LoadFileFromPackageToTempFile( RosPath, GetEntityPathInsidePackage() );
    }

    public void SaveFileToPackage( string pathToSave )
    {
      PackageReaderWriter.SaveFileToPackage( RosPath, pathToSave, GetEntityPathInsidePackage() );
    }

    public TType GetObject<TType>() where TType : class
    {
      return PackageReaderWriter.DeserializeFromPackage<TType>( RosPath, GetEntityPathInsidePackage() );
    }

    public void SaveObject<TType>( TType data )
    {
      PackageReaderWriter.SerializeToPackage( RosPath, data, GetEntityPathInsidePackage() );
    }

    #endregion

    #region IDisposable implementation

    /// <summary>
    /// Only the cached stream is released and the field is cleared, so the entity stays usable and
    /// a later GetStream opens a new stream.
    /// </summary>
    public virtual void Dispose()
    {
      if( null != _PackageStream )
      {
        _PackageStream.Dispose();
        _PackageStream = null;
      }
    }

    #endregion
  }
}
