/*
 * Round-trips three kinds of content through a NewROS package created in a temporary folder: a
 * comment string, a copied source file and a serialized object. Each is written first and then
 * read back while the same package is still open, and the loaded file is compared by its text.
 */
using System.IO;
using SimulationProjectFormat;
using Xunit;

namespace Robotics.Tests
{
    public class RosPackageTests
    {
        [Fact]
        public void NewRosKeepsCommentFineRasterAndObjects()
        {
            using (var temp = new TempFolder())
            {
                var source = temp.File("raster.src");
                File.WriteAllText(source, "LIN {X 1.0, Y 2.0}");
                using (var ros = new NewROS(temp.File("project.ross")))
                {
                    ros.Comment.WriteContentAsString("Blade 7, second pass");
                    ros.FineRaster.SaveFileToPackage(source);
                    ros.RasterCharacteristics.SaveObject(new Sample { Name = "fine", Count = 12 });

                    Assert.Equal(12, ros.RasterCharacteristics.GetObject<Sample>().Count);
                    Assert.Equal("Blade 7, second pass", ros.Comment.ReadContentAsString());
                    var loaded = ros.FineRaster.LoadFileFromPackage();
                    Assert.Equal("LIN {X 1.0, Y 2.0}", File.ReadAllText(loaded));
                    // LoadFileFromPackage hands back a file path, which the test removes itself
                    // once it has been compared.
                    File.Delete(loaded);
                }
            }
        }
    }
}
