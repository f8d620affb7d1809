/*
 * Tests the TrigerAlgorithm readers. SRCreader, TriggerReader, PCAPNGReader and KLreader each turn
 * a file into a list of point lists, one inner list per raster row, trigger line or plane. Lines
 * that carry no point are skipped without an exception. Inputs are written into a TempFolder
 * first.
 */
using System.IO;
using System.Linq;
using TrigerAlgorithm;
using Xunit;

namespace Robotics.Tests
{
    public class TriggerFileTests
    {
        [Fact]
        public void SrcReaderGivesRasterPointsWithRowAndColumnIds()
        {
            using (var temp = new TempFolder())
            {
                var path = temp.File("raster.src");
                File.WriteAllText(path, SrcFileTests.MeanderProgram);

                var raster = SRCreader.ReadFile(path);
                // Points are indexed [row][column]. The ID packs the row into the high 32 bits and
                // the column into the low bits, so row 1, column 2 is 2^32 + 2.
                Assert.Equal((1L << 32) + 2, raster[1][2].ID);
                Assert.Equal(new[] { 0f, 10f, 20f }, raster[1].Select(p => p.X));
                Assert.Equal(-1.5f, raster[1][0].C);

                var meander = SRCreader.ReadFileMeander(path);
                // The meander read reverses row 1 to X 20, 10, 0.
                Assert.Equal(new[] { 20f, 10f, 0f }, meander[1].Select(p => p.X));
                // In the meander read, each point's ID is just its row number, 1, not the packed
                // value.
                Assert.All(meander[1], p => Assert.Equal(1, p.ID));
            }
        }

        [Fact]
        public void TriggerReaderGroupsDumpLinesByLineNumber()
        {
            using (var temp = new TempFolder())
            {
                var path = temp.File("trigger.trgdmp");
                // The third field is the line number that groups the points. Fields 5 to 10 are X,
                // Y, Z, A, B and C.
                File.WriteAllLines(path, new[]
                {
                    "7 100 0 8000 1.5 2 3 4 5 6",
                    "7 101 0 8000 2.5 2 3 4 5 6",
                    "7 102 1 8000 3.5 2 3 4 5 6",
                    "broken line",
                });

                var lines = TriggerReader.ReadFile(path);
                Assert.Equal(new[] { 2, 1 }, lines.Select(l => l.Count)); // the broken line is no point
                Assert.Equal(new[] { 1.5f, 2f, 3f, 4f, 5f, 6f }, new[] { lines[0][0].X, lines[0][0].Y, lines[0][0].Z, lines[0][0].A, lines[0][0].B, lines[0][0].C });
                Assert.Equal(1, lines[1][0].LineNumber);
            }
        }

        [Fact]
        public void PcapngReaderTakesTheRobXmlOfEachLine()
        {
            using (var temp = new TempFolder())
            {
                var path = temp.File("capture.pcapng");
                // The garbage line gives no point, and text around the Rob XML is ignored.
                File.WriteAllLines(path, new[]
                {
                    "garbage without a position",
                    "xx<Rob Type=\"KUKA\"><PX>1.5</PX><PY>-2</PY><PZ>3</PZ><PA>4</PA><PB>5</PB><PC>6</PC><SL>2</SL></Rob>yy",
                    "<Rob Type=\"KUKA\"><PX>7</PX><PY>8</PY><PZ>9</PZ><PA>0</PA><PB>0</PB><PC>0</PC><SL>3</SL></Rob>",
                });

                var planes = PCAPNGReader.ReadFile(path);
                // Both points land in one plane.
                Assert.Single(planes);
                Assert.Equal(new[] { 1.5f, 7f }, planes[0].Select(p => p.X));
                Assert.Equal(-2f, planes[0][0].Y);
                // LineNumber comes from the SL element: 2 and 3.
                Assert.Equal(new[] { 2, 3 }, planes[0].Select(p => p.LineNumber));
            }
        }

        [Fact]
        public void KlReaderReadsTheBinaryRaster()
        {
            using (var temp = new TempFolder())
            {
                var path = temp.File("raster.kl");
                using (var writer = new BinaryWriter(File.Create(path)))
                {
                    // The header holds 3 and 2, matching the three columns and two rows written
                    // below, and 6, matching the six floats per point.
                    writer.Write(3); writer.Write(2); writer.Write(0); writer.Write(6);
                    for (long row = 0; row < 2; row++)
                        for (long col = 0; col < 3; col++)
                        {
                            // Each record is an 8-byte id (row << 32 plus column) followed by six
                            // floats: X, Y, Z, A, B and C.
                            writer.Write((row << 32) + col);
                            foreach (var value in new[] { col * 10f, row * 5f, 1f, 2f, 3f, 4f })
                                writer.Write(value);
                        }
                }

                var raster = KLreader.ReadFile(path);
                Assert.Equal(2, raster.Count);
                Assert.Equal(new[] { 0f, 10f, 20f }, raster[1].Select(p => p.X));
                // Y was written as row * 5, so row 1 reads 5, and C is the last float, 4.
                Assert.Equal(5f, raster[1][2].Y);
                Assert.Equal(4f, raster[1][2].C);
            }
        }
    }
}
