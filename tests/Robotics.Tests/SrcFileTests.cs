/*
 * Checks the source reader, the coordinate parser and the raster writer against a two-line meander
 * program. The reader is fed from a memory stream, and its rows, its two-dimensional raster and
 * its header values are compared with the program. The writer's output is then read back by a
 * reader with the same meander setting and must give the same frames and header.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonUtilities;
using SRCReaderWriter;
using SRCReaderWriter.Reader;
using SRCReaderWriter.Writer;
using Xunit;

namespace Robotics.Tests
{
    public class SrcFileTests
    {
        // Two scan lines of a meander raster, as a KUKA program holds them.
        public const string MeanderProgram = @"DEF BLADE_SCAN( )
;------- Initialization -------
$ADVANCE=3
BAS(#VEL_CP, 0.25)
$BASE=BASE_DATA[4]
$TOOL=TOOL_DATA[7]
;-- SEQ_0
PTP $POS_ACT
LIN {X 0, Y 0, Z 10, A 0, B 90, C 0}
LIN {X 10, Y 0, Z 10, A 0, B 90, C 0} C_DIS
LIN {X 20, Y 0, Z 10, A 0, B 90, C 0}
;-- SEQ_1
LIN {X 20, Y 5, Z 10, A 0, B 90, C 0}
LIN {X 10, Y 5, Z 10, A 0, B 90, C 0} C_DIS
PTP {X 0, Y 5, Z 10, A 0, B 90, C -1.5,S 2,T 35}
END
";

        /// <summary>
        /// The program text is ASCII-encoded into a memory stream, and the meander flag is set on
        /// the reader before the stream is assigned.
        /// </summary>
        private static SrcReader Read(string program, bool isRawRasterMeander)
        {
            var reader = new SrcReader { IsRawRasterMeander = isRawRasterMeander };
            reader.AssignSRCFile(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(program)));
            return reader;
        }

        private static float[] Xs(IEnumerable<OrientedPoint> line) => line.Select(p => p.X).ToArray();

        [Fact]
        public void ReaderGivesRowsColumnsAndHeader()
        {
            var reader = Read(MeanderProgram, true);
            var rows = reader.ReadRasterList();
            // Only the coordinate lines count as points: PTP $POS_ACT adds none, so each SEQ block
            // gives three.
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { 0f, 10f, 20f }, Xs(rows[0]));
            Assert.Equal(new[] { 0f, 10f, 20f }, Xs(rows[1])); // the odd row is turned back
            // After the row is turned back, the closing PTP at x = 0 becomes the first point of
            // row 1, and it carries S 2 and T 35.
            var last = (RobotFrame)rows[1][0];
            // Indexes 0 to 5 give X, Y, Z, A, B and C, in that order.
            Assert.Equal(new[] { 0f, 5f, 10f, 0f, 90f, -1.5f }, Enumerable.Range(0, 6).Select(i => last[i]));
            Assert.Equal(2, last.S);
            Assert.Equal(35, last.T);

            var raster = reader.ReadRaster();
            Assert.Equal(2, raster.GetLength(0));
            Assert.Equal(3, raster.GetLength(1));
            Assert.Equal(5f, raster[1, 2].Y);

            var container = reader.SRCContainer;
            Assert.Equal("BLADE_SCAN", container.ProgramName);
            // These come from $ADVANCE, from the number in BAS(#VEL_CP, ...) and from the indexes
            // of BASE_DATA and TOOL_DATA.
            Assert.Equal(3, container.Advance);
            Assert.Equal(0.25f, container.Velocity_mps);
            Assert.Equal(4, container.BaseIndex);
            Assert.Equal(7, container.ToolIndex);

            // Without the meander flag, row 1 keeps its file order of x = 20, 10, 0.
            Assert.Equal(new[] { 20f, 10f, 0f }, Xs(Read(MeanderProgram, false).ReadRasterList()[1]));
            Assert.Empty(new SrcReader().ReadRaster()); // no file yet: an empty raster
        }

        [Fact]
        public void CoordinatesConverterParsesLandaliaStrings()
        {
            // The value 3e1 shows that exponent notation is accepted; it reads as 30.
            var point = RobotCoordinatesConverter.GetOrientedPointFromLANDALIAString("{X 1.5, Y -2, Z 3e1, A 4, B 5, C 6}");
            Assert.Equal(new[] { 1.5f, -2f, 30f, 4f, 5f, 6f }, Enumerable.Range(0, 6).Select(i => point[i]));
            var frame = RobotCoordinatesConverter.GetFrameFromLANDALIAString("{X 1, Y 2, Z 3, A 4, B 5, C 6, S 6, T 27}");
            Assert.Equal(27, frame.T);
            Assert.Equal(new[] { 10f, -20.5f, 30f }, RobotCoordinatesConverter.GetJointsFromLANDALIAString("{A1 10, A2 -20.5, A3 30}"));
            // A line without a coordinate block, or blank text, gives null rather than throwing.
            Assert.Null(RobotCoordinatesConverter.GetFrameFromLANDALIAString("PTP $POS_ACT"));
            Assert.Null(RobotCoordinatesConverter.GetOrientedPointFromLANDALIAString(" "));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WriterWritesAProgramThatTheReaderReadsBack(bool meander)
        {
            var container = new SRCFileContainer { ProgramName = "BLADE_SCAN", Advance = 4, BaseIndex = 2, ToolIndex = 9 };
            // This builds three rows of four frames: x = 0, 12.5, 25 and 37.5, y = 0, -2 and -4, z
            // = 100, and C equal to the row number.
            for (int row = 0; row < 3; row++)
                container.FramesRaster.Add(Enumerable.Range(0, 4).Select(col => (OrientedPoint)new RobotFrame(col * 12.5f, row * -2f, 100f, 0f, 90f, row)).ToList());

            var stream = new MemoryStream();
            new SrcWriter_Raster(meander).WriteSRCToStream(container, stream);
            var program = System.Text.Encoding.UTF8.GetString(stream.ToArray());
            var reader = Read(program, meander);

            var rows = reader.ReadRasterList();
            Assert.Equal(3, rows.Count);
            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 4; col++)
                    Assert.True(container.FramesRaster[row][col].IsEqualTo(rows[row][col]), program);
            Assert.Equal("BLADE_SCAN", reader.SRCContainer.ProgramName);
            Assert.Equal(4, reader.SRCContainer.Advance);
            Assert.Equal(2, reader.SRCContainer.BaseIndex);
            Assert.Equal(9, reader.SRCContainer.ToolIndex);
            // The line after ";-- SEQ_1" is the first point written for row 1: with meander it is
            // the last frame, at x = 37.5; otherwise it is the first frame, at x = 0.
            Assert.Contains(meander ? "LIN {X 37.5, Y -2, Z 100, A 0, B 90, C 1}" : "LIN {X 0, Y -2, Z 100, A 0, B 90, C 1}", program.Split('\n')[program.Split('\n').ToList().FindIndex(l => l.Contains(";-- SEQ_1")) + 1]);
        }
    }
}
