/*
 * Tests for the TRG0314 file handling. In the first test, positions loaded from a text file are
 * matched against incoming coordinates using separate tolerances for each axis. In the second,
 * PathFileManager lists files by pattern and turns .src, .ross, .pcapng and .trgdmp files into
 * point lists, throwing for any other extension. Each test writes its inputs into a TempFolder
 * held by a using block.
 */
using System;
using System.IO;
using System.Linq;
using SimulationProjectFormat;
using Trg0314;
using Xunit;

namespace Robotics.Tests
{
    public class Trg0314FileTests
    {
        [Fact]
        public void LogicTesterFindsPositionsWithinTolerance()
        {
            using (var temp = new TempFolder())
            {
                var path = temp.File("positions.txt");
                File.WriteAllLines(path, new[] { "; sent positions", "LIN {X 1,5; Y 2; Z 3; A 4; B 5; C 6}", "LIN {X 11.5; Y 2; Z 3; A 4; B 5; C 6}" });
                // Linear axes may differ by 0.5 and angular axes by 0.1 before a position stops
                // matching.
                var tester = new TRG0314LogicTester { XTol = 0.5f, YTol = 0.5f, ZTol = 0.5f, ATol = 0.1f, BTol = 0.1f, CTol = 0.1f };
                tester.LoadPositions(path);

                Assert.True(tester.LoadedPositions());
                Assert.Equal(new[] { 1.5f, 11.5f }, tester.Positions.Select(p => p.X));
                // Only A differs from the first position, by 0.5, which exceeds ATol 0.1, so the
                // result is 0 and nothing is counted.
                Assert.Equal(0, tester.TestPosition(new CoordPlus { X = 1.5f, Y = 2, Z = 3, A = 4.5f, B = 5, C = 6 }));
                // X and Y are each 0.4 off, inside 0.5, so this matches the first position: the
                // result is 1 and Stat[0] counts it.
                Assert.Equal(1, tester.TestPosition(new CoordPlus { X = 1.9f, Y = 2.4f, Z = 3, A = 4, B = 5, C = 6 }));
                Assert.Equal(1, tester.Stat[0]);
                Assert.Equal(1, tester.TestPosition(new CoordPlus { X = 11.5f, Y = 2, Z = 3, A = 4, B = 5, C = 6 }));
                // Both loaded positions have now been matched in order, and the cursor stands at
                // 2.
                Assert.Equal(2, tester._CurPos);
                // A failed load clears the earlier successful one, so LoadedPositions turns false.
                tester.LoadPositions(temp.File("missing.txt"));
                Assert.False(tester.LoadedPositions());
            }
        }

        [Fact]
        public void PathFileManagerListsAndReadsEachFileKind()
        {
            using (var temp = new TempFolder())
            {
                var src = temp.File("blade.src");
                File.WriteAllText(src, SrcFileTests.MeanderProgram);
                using (var ros = new NewROS(temp.File("blade.ross")))
                    ros.FineRaster.SaveFileToPackage(src);
                File.WriteAllLines(temp.File("capture.pcapng"), new[] { "<Rob Type=\"LANDALIA\"><PX>7</PX><PY>8</PY><PZ>9</PZ><PA>0</PA><PB>0</PB><PC>0</PC><SL>3</SL></Rob>" });
                File.WriteAllLines(temp.File("trigger.trgdmp"), new[] { "7 100 2 8000 1.5 2 3 4 5 6" });
                // An empty .txt file is kept only to show that unknown extensions are rejected.
                File.WriteAllText(temp.File("notes.txt"), "");

                // Only the .src file matches the pattern, and NameShort is its name relative to
                // the folder, with a leading slash.
                Assert.Equal(new[] { "/blade.src" }, PathFileManager.GetFiles(temp.Path, "*.src").Select(i => i.NameShort));

                var fromSrc = PathFileManager.ReadFile(src);
                Assert.Equal(new[] { 0f, 10f, 20f, 0f, 10f, 20f }, fromSrc.Select(p => p.X));
                // The ID packs the row into the high 32 bits and the column into the low bits. Row
                // 1, column 2 gives 2^32 + 2.
                Assert.Equal((1L << 32) + 2, fromSrc[5].ID);
                var fromRos = PathFileManager.ReadFile(temp.File("blade.ross"));
                // Read from the package, the second row comes back reversed (20, 10, 0), unlike
                // the .src read in file order.
                Assert.Equal(new[] { 0f, 10f, 20f, 20f, 10f, 0f }, fromRos.Select(p => p.X));
                var fromPcapng = PathFileManager.ReadFile(temp.File("capture.pcapng")).Single();
                // X comes from PX and ID from SL.
                Assert.Equal(new[] { 7f, 3f }, new[] { fromPcapng.X, fromPcapng.ID });
                var fromDump = PathFileManager.ReadFile(temp.File("trigger.trgdmp")).Single();
                Assert.Equal(new[] { 1.5f, 2f, 100f }, new[] { fromDump.X, fromDump.ID, fromDump.ID_debug });
                Assert.Throws<NotSupportedException>(() => PathFileManager.ReadFile(temp.File("notes.txt")));
            }
        }
    }
}
