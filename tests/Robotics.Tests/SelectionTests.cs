/*
 * Drives the ISelection algorithms with a fixed two-line raster and a synthetic trigger path, and
 * records the lines, portions and unused trigger ids that each algorithm raises through its
 * events. The data-selection theory checks which trigger is chosen, which ids are reported unused,
 * that calls after the last line add nothing, and that SetRaster starts a new run. Two further
 * facts cover the per-trigger output of RasterSelection and the signed distance from MathHelper.
 */
using System.Collections.Generic;
using System.Linq;
using TrigerAlgorithm;
using Xunit;

namespace Robotics.Tests
{
    public class SelectionTests
    {
        // Two raster lines of three points, in the robot's (meander) order.
        public static List<List<RasterPoint>> Raster() => new List<List<RasterPoint>> { Line(0, 0, 0, 10, 20), Line(1, 5, 20, 10, 0) };

        /// <summary>
        /// Each id packs the row into the upper 32 bits and the column into the lower ones; for
        /// example, row 1, column 2 gives (1L &lt;&lt; 32) + 2.
        /// </summary>
        private static List<RasterPoint> Line(int row, float y, params float[] xs) =>
            xs.Select((x, col) => new RasterPoint { ID = ((long)row << 32) + col, X = x, Y = y, Z = 1 }).ToList();

        // Positions 1 mm apart along the raster: ids 0..21 on line 0, 22..25 off the raster between the lines, 26..47 on line 1.
        public static List<TriggerPoint> Path()
        {
            var path = new List<TriggerPoint>();
            for (int x = 0; x <= 21; x++) path.Add(Point(path.Count, x, 0, 0));
            for (int y = 1; y <= 4; y++) path.Add(Point(path.Count, 20, y, 0));
            for (int x = 20; x >= -1; x--) path.Add(Point(path.Count, x, 5, 1));
            return path;
        }

        private static TriggerPoint Point(long id, float x, float y, int line) =>
            new TriggerPoint { ID = id, X = x, Y = y, Z = 1, LineNumber = line, TimeDelay_mus = 8000 };

        /// <summary>
        /// It subscribes before any raster is set, so every event of a run is caught, and ToList
        /// keeps each line as it was when raised.
        /// </summary>
        private class Recorder
        {
            public List<List<TriggerResultPoint>> Lines = new List<List<TriggerResultPoint>>();
            public List<TriggerResultPoint> Portions = new List<TriggerResultPoint>();
            public List<long> NotUsed = new List<long>();

            public Recorder(ISelection selection)
            {
                selection.NewCoordinatesLine += l => Lines.Add(l.ToList());
                selection.NewCoordinatesPortion += p => Portions.AddRange(p);
                selection.NotUsedData += n => NotUsed.AddRange(n);
            }
        }

        /// <summary>
        /// Both ends are included: Range(21, 25) gives 21, 22, 23, 24 and 25.
        /// </summary>
        private static IEnumerable<long> Range(long from, long to) => Enumerable.Range((int)from, (int)(to - from + 1)).Select(i => (long)i);

        /// <summary>
        /// The second value is how many path points are fed; DataDistanceSelection gets 47, so it
        /// stops at id 46 (x = 0) instead of id 47 (x = -1).
        /// </summary>
        [Theory]
        [InlineData(typeof(DataSelection), 48)]
        [InlineData(typeof(DataTimeSelection), 48)]
        [InlineData(typeof(DataDistanceSelection), 47)]
        public void DataSelectionsPickTheTriggerClosestToEachRasterPoint(System.Type algorithm, int pointCount)
        {
            var selection = (ISelection)System.Activator.CreateInstance(algorithm);
            if (selection is DataTimeSelection timeSelection) timeSelection.RobotJitteringDistance_mm = 0.5f; // as TRG0314Wrapper sets it
            var recorder = new Recorder(selection);
            Assert.False(selection.IsInitialized());
            selection.SetRaster(Raster(), 1);
            Assert.True(selection.IsInitialized());

            foreach (var point in Path().Take(pointCount))
                selection.NewTriggerPoint(point);
            selection.Finish();

            Assert.Equal(2, recorder.Lines.Count);
            Assert.Equal(new long[] { 0, 10, 20 }, recorder.Lines[0].Select(p => p.TrgId));
            Assert.Equal(new long[] { 26, 36, 46 }, recorder.Lines[1].Select(p => p.TrgId));
            Assert.Equal(Raster().SelectMany(l => l).Select(p => p.ID), recorder.Portions.Select(p => p.Id));
            // Trigger 46 sits exactly on raster point (0, 5), so its distance is zero.
            Assert.Equal(20f, recorder.Lines[0][2].Coordinate.X);
            Assert.Equal(0f, recorder.Lines[1][2].dist);
            // Every trigger between two chosen ones is reported unused, including the off-raster
            // ids 21 to 25; id 47, which comes after the last choice, is not in the list.
            Assert.Equal(new[] { Range(1, 9), Range(11, 19), Range(21, 25), Range(27, 35), Range(37, 45) }.SelectMany(r => r), recorder.NotUsed);

            // after the last line: another trigger and another Finish add nothing
            selection.NewTriggerPoint(Point(48, -2, 5, 1));
            selection.Finish();
            Assert.Equal(2, recorder.Lines.Count);
            Assert.Equal(6, recorder.Portions.Count);

            // finished with the triggers far from the raster point: no trigger found for it
            selection.SetRaster(Raster(), 1);
            foreach (var x in new[] { -1000, -999, -998 })
                selection.NewTriggerPoint(Point(1000 + x, x, 0, 0));
            selection.Finish();

            // three raster points taken at once on lines of three
            selection.SetRaster(Raster(), 3);
            // Only Lines is cleared, so the count checks this run alone; Portions keeps the
            // entries from the earlier runs.
            recorder.Lines.Clear();
            foreach (var point in Path().Take(pointCount))
                selection.NewTriggerPoint(point);
            selection.Finish();
            Assert.Equal(2, recorder.Lines.Count);

            if (algorithm == typeof(DataDistanceSelection)) // a run-up before line 1, from x = 26: its first raster point goes to a trigger of line 1
            {
                selection.SetRaster(Raster(), 1);
                recorder.Lines.Clear();
                foreach (var point in Path().Take(26).Concat(Enumerable.Range(0, 28).Select(i => Point(26 + i, 26 - i, 5, 1))))
                    selection.NewTriggerPoint(point);
                Assert.Equal(new long[] { 32, 42, 52 }, recorder.Lines[1].Select(p => p.TrgId));
            }
        }

        [Fact]
        public void RasterSelectionSpreadsALineOfTriggersOverTheRasterLine()
        {
            var selection = new RasterSelection();
            var recorder = new Recorder(selection);
            selection.SetRaster(Raster(), 1);

            foreach (var point in Path())
                selection.NewTriggerPoint(point);

            // Each line gets 21 results, one for each trigger from x = 0 to 20, rather than one
            // for each raster point; trigger 21 and the triggers between the lines are left out.
            Assert.Equal(2, recorder.Lines.Count);
            Assert.Equal(Range(0, 20), recorder.Lines[0].Select(p => p.TrgId));
            Assert.Equal(Range(26, 46).Reverse(), recorder.Lines[1].Select(p => p.TrgId)); // the odd line is indexed from its far end
            Assert.Equal((1L << 32) + 20, recorder.Lines[1][20].Id);
        }

        [Fact]
        public void DistanceFromVectorToProjectionIsSignedByTheSegmentEnd()
        {
            float dist;
            // With the segment from (0,0,0) to (1,0,0), the point (5,3,0) projects to x = 5, which
            // is 4 past the end. The point (0.5,3,0) gives -0.5 and (-2,0,0) gives -3, so points
            // whose projection falls before the end come out negative.
            Assert.True(MathHelper.DistanceFromVectorToProjection(0, 0, 0, 1, 0, 0, 5, 3, 0, out dist));
            Assert.Equal(4f, dist);
            Assert.True(MathHelper.DistanceFromVectorToProjection(0, 0, 0, 1, 0, 0, 0.5f, 3, 0, out dist));
            Assert.Equal(-0.5f, dist);
            Assert.True(MathHelper.DistanceFromVectorToProjection(0, 0, 0, 1, 0, 0, -2, 0, 0, out dist));
            Assert.Equal(-3f, dist);
            // A segment of zero length has no direction, so the call returns false and dist is
            // NaN.
            Assert.False(MathHelper.DistanceFromVectorToProjection(1, 1, 1, 1, 1, 1, 5, 0, 0, out dist));
            Assert.True(float.IsNaN(dist));
        }
    }
}
