/*
 * Exercises the acoustic acquisition and processing side. Vector builds an A1560 acoustic vector
 * whose CTP is [line, point, 0], and the numbering processor and the correction curve read that
 * CTP. The data-path test chains processors through their DataOut events in the order
 * ApplicationController uses. Later tests cover the correction curve, the TGC array helper, RAM
 * storage, gate statistics of a synthetic echo, the trigger controller driving a local TRG0314
 * board, and the C-scan heat map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using A1560APICOM;
using AcousticInspectionDataTypes;
using DeviceStandIns;
using MathildaCrossHatchGUI.Controllers;
using MathildaCrossHatchGUI.ViewModels;
using OxyPlot.Series;
using Xunit;

namespace Robotics.Tests
{
    public class MathildaTests
    {
        /// <summary>
        /// Throughout these tests, Ctp[0] is read as the scan line and Ctp[1] as the point.
        /// </summary>
        private static A1560V01AcousticInspectionVector Vector(int line, int point, params short[] samples) =>
            new A1560V01AcousticInspectionVector(samples) { Ctp = new[] { line, point, 0 } };

        [Fact]
        public void DataPathNumbersLinesAndKeepsTheGateMaximum()
        {
            // as ApplicationController joins them: A1560.DataReceived -> post-processor -> visualization pre-processor -> processor
            var numbering = new ScanLineNumberingProcessor();
            var transparent = new TransparentAcousticInspectionDataProcessor();
            // The gate spans samples 1 to 2, so of 900, -10·point, 5, 700 only -10·point and 5
            // count. Point 3 gives a maximum magnitude of 30, and the 900 and 700 outside the gate
            // are ignored.
            var gate = new GateAmplitudeFilteringProcessor { GateStart = 1, GateEnd = 2 };
            var lines = new List<int>();
            var amplitudes = new List<short>();
            numbering.DataOut += data => lines.AddRange(data.Cast<A1560V01AcousticInspectionVector>().Select(v => v.Ctp[0]));
            numbering.DataOut += transparent.OnDataIn;
            transparent.DataOut += gate.OnDataIn;
            // The gate passes its output on asynchronously, hence the lock and the polling below;
            // each output vector holds one value.
            gate.DataOut += data => { lock (amplitudes) amplitudes.AddRange(data.Select(v => v.Single())); };

            foreach (var point in new[] { 1, 2, 3, 2, 1 })
                numbering.OnVectorIn(new AcquisitionData(Vector(0, point, 900, (short)(-10 * point), 5, 700)));
            Assert.True(Ports.WaitFor(() => { lock (amplitudes) return amplitudes.Count == 5; }));
            Assert.Equal(new[] { 1, 1, 1, 2, 2 }, lines); // the scan line changes with the direction of the CTP
            Assert.Equal(new short[] { 10, 20, 30, 20, 10 }, amplitudes);
            numbering.Dispose();

            var ignoring = new IgnoringAcousticInspectionDataProcessor();
            // This processor raises no DataOut for this input, so the count stays at 5.
            ignoring.DataOut += data => amplitudes.Add(0);
            ignoring.OnDataIn(new AcousticInspectionData { Vector(0, 1, 5) });
            Assert.Equal(5, amplitudes.Count);
        }

        [Fact]
        public void CorrectionCurveProcessorDividesByTheCurveAtThePoint()
        {
            var curve = new AcousticInspectionData { Vector(0, 0, 1, 1, 1), Vector(0, 0, 1, 2, 4) };
            var processor = new CorrectionCurveApplyingProcessor(curve);
            AcousticInspectionData result = null;
            processor.DataOut += data => result = data;
            processor.OnDataIn(new AcousticInspectionData { Vector(3, 2, 400, -80) });
            Assert.Equal(new short[] { 100, -20 }, result[0]);
            curve[1][2] = 0; // no correction where the curve is zero
            processor.OnDataIn(new AcousticInspectionData { Vector(3, 2, 400, -80) });
            Assert.Equal(new short[] { 400, -80 }, result[0]);
        }

        [Fact]
        public void CorrectionCurveLevelsEvenAndOddLines()
        {
            var stored = new AcousticInspectionData
            {
                Vector(2, 10, 100, -20), Vector(2, 11, 10, -50), Vector(4, 10, 60), // even lines: point 10 averages to 80
                Vector(1, 10, 80), Vector(1, 11, -40),
            };
            var curve = new CorrectionCurve(stored);

            var even = Vector(6, 11, 50, -25);
            var odd = Vector(3, 11, 40);
            curve.Correct(new AcousticInspectionData { even, odd });
            Assert.Equal(new short[] { 80, -40 }, even); // times the even level 80, over 50 at the point
            Assert.Equal(new short[] { 80 }, odd);       // times the odd level 80, over 40
            // Data keeps one vector per calibrated point, ordered by point.
            Assert.Equal(new[] { 10, 11 }, curve.Data.Cast<A1560V01AcousticInspectionVector>().Select(v => v.Ctp[1]));
            Assert.Equal(new short[] { 80, 50 }, curve.Data.Select(v => v[0]));

            // Samples 1 to 2 hold -50 and 20, so the biggest magnitude is 50; the 100 and 300 lie
            // outside that range.
            Assert.Equal(50, ProcessingController.MaxAmplitudeValue(Vector(0, 0, 100, -50, 20, 300), 1, 2));
            Assert.Equal(new short[] { 120, 60 }, ProcessingController.CalculateDscan(stored).Single().Take(2));

            // even lines only, equal amplitudes at a point: their average; a point not calibrated is left as it is
            var evenOnly = new CorrectionCurve(new AcousticInspectionData { Vector(0, 1, 45), Vector(2, 1, -45), Vector(4, 1, 45) });
            // The -45 counts by its magnitude, so the level is 45 and not the signed average of
            // 15.
            Assert.Equal(new short[] { 45 }, evenOnly.Data.Select(v => v[0]));
            var uncalibrated = Vector(2, 7, 30);
            evenOnly.Correct(uncalibrated);
            Assert.Equal(new short[] { 30 }, uncalibrated);
        }

        [Fact]
        public void TgcArrayStartsAtTheCurveStartAgainstOneFixedGain()
        {
            // 5 dB base, +0 then +30 dB from 2 mm (10 samples a mm), a point every 10 samples
            var helper = new A1560VD.TGCHelper();
            var tgc = helper.GetTgcArrayForA1560(new[] { 0f, 30f }, 2, 1000, 10, 10, 5, 50);
            Assert.Equal(new[] { 13396, 13396, 3004, 13396 }, new[] { 10, 25, 35, 45 }.Select(i => tgc[i]));
            Assert.Equal(0, helper.BaseGain);
        }

        [Fact]
        public void StorageKeepsDataOnlyWhenEnabled()
        {
            var storage = new StorageController();
            storage.OnDataReceived(new AcousticInspectionData { Vector(0, 1, 1) });
            System.Threading.Thread.Sleep(50); // stored, or not, by the storage's own worker
            // The sleep lets the worker handle the first batch while storage is still off. Without
            // it, that batch could be taken after the flag is set and end up stored.
            storage.ReceivedDataRamStorageEnabled = true;
            storage.OnDataReceived(new AcousticInspectionData { Vector(0, 2, 2), Vector(0, 3, 3) });
            // Enabled data is stored asynchronously, so the count is polled; only the two later
            // vectors appear.
            Assert.True(Ports.WaitFor(() => storage.RamData.Count == 2));
            Assert.Equal(new short[] { 2, 3 }, storage.RamData.Select(v => v[0]));
            storage.ReceivedDataRamStorageClear();
            // Clearing takes effect at once, with no wait.
            Assert.Empty(storage.RamData);
            storage.Dispose();
        }

        [Fact]
        public void VectorStatsFindTheMaximaInsideTheGate()
        {
            // an echo of 1000 at sample 100 inside the gate, a smaller one of 300 under the level, a bigger one of 2000 after the gate
            Func<int, double, double> echo = (i, center) => Math.Exp(-Math.Pow((i - center) / 6.0, 2)) * Math.Cos(2 * Math.PI * (i - center) / 8);
            // At sample 100 the first echo contributes exactly 1000. The other echoes lie 40 and
            // 100 samples away and round to nothing in a short. So the maximum inside the gate is
            // 1000 at offset 100.
            var samples = Enumerable.Range(0, 256).Select(i => (short)(1000 * echo(i, 100) + 300 * echo(i, 60) + 2000 * echo(i, 200))).ToArray();
            var stats = new VectorStats
            {
                Gate = new Gate { StartSamples = 40, EndSamples = 150, LevelADC = 500 },
                MaxPointCalculated = true,
                MaxEnvelopeCalculated = true,
            };
            stats.vector = Vector(7, 9, samples);

            Assert.Equal(100, stats.MaxPointOffset);
            Assert.Equal(1000, stats.MaxPointValue);
            // The envelope only approximates the peak, so its offset and value are checked within
            // a range.
            Assert.InRange(stats.MaxEnvelopeOffset, 98, 102);
            Assert.InRange(stats.MaxEnvelopeValue, 950, 1050);
            // There is one envelope value for each of the 256 samples.
            Assert.Equal(256, stats.Envelope.Count);
            Assert.Equal(new[] { 7, 9, 0 }, stats.Ctp);
        }

        [Fact]
        public void TriggerControllerDrivesTheBoard()
        {
            using (var board = new Trg0314StandIn(0, 0))
            {
                var controller = new TriggerController { Ip = "127.0.0.1", CommandPort = (ushort)board.CommandPort, DataPort = (ushort)board.DataPort };
                int changes = 0;
                controller.ConnectionStateChanged += () => changes++;
                controller.Init();
                // Init raises ConnectionStateChanged twice before Connected holds.
                Assert.True(Ports.WaitFor(() => controller.Connected && changes == 2));

                controller.TriggerMode = TriggerMode.Timed;
                Assert.Contains("CTPP", board.Running);
                controller.TimerFrequencyHz = 50;
                Assert.Equal(50, board.Value("CTPP.PRR"));
                controller.TimerPeriodUs = 10000;
                // A 10000 µs period gives 1 000 000 / 10000 = 100 for PRR, the same unit
                // TimerFrequencyHz set it in, and the timer keeps running.
                Assert.Equal(100, board.Value("CTPP.PRR"));
                Assert.Contains("CTPP", board.Running);

                controller.TriggerMode = TriggerMode.QEI;
                Assert.DoesNotContain("CTPP", board.Running);
                Assert.Contains("QEI", board.Running);
                controller.QeiSkipPoints = 3;
                Assert.Equal(3, board.Value("QEI.SKIP_POINTS"));
                controller.Reset();
                // Disable stops QEI on the board.
                controller.Disable();
                Assert.DoesNotContain("QEI", board.Running);

                controller.Disconnect(); // the keep-alive connects again
                Assert.True(Ports.WaitFor(() => controller.Connected && changes == 4));
                controller.Dispose(); // and stops
                System.Threading.Thread.Sleep(1200);
                // No state change follows in the 1.2 s after Dispose, so the keep-alive no longer
                // reconnects.
                Assert.Equal(4, changes);
            }
        }

        [Fact]
        public void CscanViewModelPutsNewDataIntoItsHeatMap()
        {
            var viewModel = new CscanViewModel();
            var data = new double[3, 4];
            data[2, 3] = 1500;
            // Setting Data hands the array itself to the single heat map series and sets X1 and Y1
            // to the sizes of its first and second dimensions, 3 and 4.
            viewModel.Data = data;
            var heatMap = (HeatMapSeries)viewModel.CscanPlotModel.Series.Single();
            Assert.Same(data, heatMap.Data);
            Assert.Equal(3, heatMap.X1);
            Assert.Equal(4, heatMap.Y1);
        }
    }
}
