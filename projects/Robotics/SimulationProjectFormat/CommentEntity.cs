/*
 * Binds the part Comment.txt to a project file path; all reading and writing is inherited from
 * PackageEntity.
 */
namespace SimulationProjectFormat
{
  public class CommentEntity : PackageEntity
  {
    private string _PName = PartNamesCollection_ROS.Comment.Value;

    public CommentEntity( string rosPath ) : base( rosPath )
    {
    }

    public override string PName
    {
      get { return _PName; }
    }
  }
}
