/*
 * Formats a part name and its extension as name.ext, so Mesh and xml give Mesh.xml. With a null or
 * empty extension, only the bare name is returned.
 */
namespace SimulationProjectFormat
{
  public class PartName
  {
    private readonly string _Name;
    private readonly string _Extension;

    public PartName( string name, string extension )
    {
      this._Name = name;
      this._Extension = extension;
    }

    public override string ToString()
    {
      if( string.IsNullOrEmpty( _Extension ) )
        return _Name;
      return $"{_Name}.{_Extension}";
    }

    public string Value
    {
      get { return this.ToString(); }
    }
  }
}
