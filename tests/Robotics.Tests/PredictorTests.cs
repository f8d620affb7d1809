/*
 * Feeds three TrigerAlgorithm predictors the same synthetic LANDALIA path against the raster from
 * SelectionTests.Raster(), which has two lines of three points. HardwarePredictor reports each
 * timed raster point, and the lost one, as strings. HardwarePredictorForTest names the LANDALIA id
 * that each trigger follows. HardwarePredictorExtend fills a line-by-point array of trigger ids
 * from per-point delay lists. Because the ids are numbered alike, the last two predictors pick out
 * the same LANDALIA points.
 */
using System.Collections.Generic;
using System.Linq;
using TrigerAlgorithm;
using Xunit;

namespace Robotics.Tests
{
    public class PredictorTests
    {
        // LANDALIA positions every 4 ms, 1 mm apart; on line 1 the robot jumps from x=14 to x=11, past the raster point at x=10.
        private static IEnumerable<LANDALIAPoint> Path()
        {
            for (int x = -5; x <= 22; x++) yield return new LANDALIAPoint { X = x, Z = 1, LineNumber = 0 };
            foreach (int x in Enumerable.Range(14, 12).Reverse().Concat(Enumerable.Range(-3, 15).Reverse()))
                yield return new LANDALIAPoint { X = x, Y = 5, Z = 1, LineNumber = 1 };
        }

        [Fact]
        public void HardwarePredictorTimesEachRasterPointAndReportsTheSkippedOne()
        {
            var predictor = new HardwarePredictor(5);
            Assert.False(predictor.IsInitialized);
            var sender = predictor.SetRaster(SelectionTests.Raster());
            var ctp = new List<string>();
            var tcp = new List<string>();
            sender.CTPEvent += ctp.Add;
            sender.TCPEvent += tcp.Add;

            foreach (var point in Path())
                predictor.NewLANDALIAPoint(point);

            // IDs 0 to 4 go to the five points that were sent; the lost point gets no ID.
            Assert.Equal(Enumerable.Range(0, 5).Select(id => "Send CTP in 4000 musec; ID = " + id), ctp);
            Assert.Equal(new[] { "Position 0-0 with ID = 0", "Position 0-1 with ID = 1", "Position 0-2 with ID = 2", "Position 1-0 with ID = 3",
                "Position 1-1 is lost", "Position 1-2 with ID = 4" }, tcp);
        }

        [Fact]
        public void TestPredictorNamesTheLandaliaIdBeforeEachRasterPoint()
        {
            var predictor = new HardwarePredictorForTest(5);
            var lines = new List<string>();
            predictor.SetRaster(SelectionTests.Raster()).TestLineEvent += lines.Add;

            int id = 100;
            foreach (var point in Path())
                predictor.NewLANDALIAPoint(point, id++);

            Assert.Equal(new[] { "Position 0-0 (0) after ID=104 wait 4000 us", "Position 0-1 (1) after ID=112 wait 4000 us", "Position 0-2 (2) after ID=122 wait 4000 us",
                "Position 1-0 (4294967296) after ID=132 wait 4000 us", "Position 1-1 (4294967297) is lost", "Position 1-2 (4294967298) after ID=148 wait 4000 us" }, lines);
        }

        [Fact]
        public void ExtendedPredictorFillsTheRasterOfTriggerIds()
        {
            var predictor = new HardwarePredictorExtend(5);
            OrientedPointIDs result = null;
            predictor.SetRaster(SelectionTests.Raster()).DataEvent += ids => result = new OrientedPointIDs(ids);

            long id = 0;
            foreach (var point in Path())
            {
                // Each LANDALIA point offers three ids, 3n, 3n+1 and 3n+2, with delays of 0, 3000
                // and 5000 µs.
                predictor.NewLANDALIAPoint(point, new List<IDdelay> { new IDdelay { ID = id, Delay = 0 }, new IDdelay { ID = id + 1, Delay = 3000 }, new IDdelay { ID = id + 2, Delay = 5000 } });
                id += 3;
            }

            // 13 = 3·4 + 1 is the 3000 µs id of the fifth point, the same point the test predictor
            // names as ID=104. Likewise, 37 = 3·12 + 1 matches ID=112.
            Assert.NotNull(result);
            Assert.Null(result.Ids[1, 1]);
            // each raster point lies (just under) 4000 us ahead of the LANDALIA point: the id whose delay is the nearest below, 3000 us
            Assert.Equal(new long?[] { 13, 37, 67, 97, null, 145 }, result.Ids.Cast<long?>());

            // a later line longer than the first; finished before any point came: nothing found
            var raster = SelectionTests.Raster();
            raster[1].Add(new RasterPoint { ID = (1L << 32) + 3, X = -2, Y = 5, Z = 1 });
            CommonUtilities.OrientedPointID[,] ids = null;
            predictor.SetRaster(raster).DataEvent += found => ids = found;
            // Finish with no points seen still raises DataEvent. The array is sized 2 lines by 4
            // points, following the longest line, and every entry is null.
            predictor.Finish();
            Assert.Equal(new[] { 2, 4 }, new[] { ids.GetLength(0), ids.GetLength(1) });
            Assert.All(ids.Cast<CommonUtilities.OrientedPointID>(), Assert.Null);
        }

        private class OrientedPointIDs
        {
            public long?[,] Ids = new long?[2, 3];
            public OrientedPointIDs(CommonUtilities.OrientedPointID[,] points)
            {
                for (int i = 0; i < 2; i++)
                    for (int j = 0; j < 3; j++)
                        Ids[i, j] = points[i, j]?.ID;
            }
        }
    }
}
