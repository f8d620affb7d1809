using System;
using System.Collections.Generic;
using System.Linq;
using A1560APICOM;
using AcousticInspectionDataTypes;
using DeviceStandIns;
using Xunit;

namespace Robotics.Tests
{
    public class A1560Tests
    {
        private static void Connected(Action<A1560StandIn, A1560> test)
        {
            using (var device = new A1560StandIn())
            {
                var a1560 = new A1560();
                a1560.Connect("127.0.0.1");
                try
                {
                    test(device, a1560);
                }
                finally
                {
                    a1560.Dispose();
                }
            }
        }

        [Fact]
        public void ConnectReadsTheDeviceAndDisconnects()
        {
            var a1560 = new A1560();
            // Before Connect, starting the device, setting a gain and changing the IP are all
            // expected to throw InvalidOperationException rather than be queued.
            Assert.Throws<InvalidOperationException>(() => a1560.Start());
            Assert.Throws<InvalidOperationException>(() => a1560.GainDb = 10);
            Assert.Throws<InvalidOperationException>(() => a1560.SetNewIp("10.0.0.7"));
            using (var device = new A1560StandIn())
            {
                // These are seeded before Connect, so the asserts below show that Connect reads
                // them back. The expected gain of 26 includes this fine gain of 6, and SYNC_SOURCE
                // 2 is the Sensor row of the mode table in
                // TriggeringModesWriteSlaveAndSynchronization.
                device.Parameters["FINE_GAIN_DB"] = 6;
                device.Parameters["SYNC_SOURCE"] = 2;
                a1560.Connect("127.0.0.1");
                Assert.True(a1560.Connected);
                Assert.Equal(1560, a1560.UnitVersion);
                Assert.Equal(1, a1560.ProtocolVersion);
                Assert.Equal(26, a1560.GainDb);
                Assert.Equal(1024, a1560.VectorLengthSamples);
                Assert.Equal((int)TriggeringModeType.Sensor, a1560.TriggeringMode);
                // Both are expected to be 0 on the device once Connect has returned.
                Assert.Equal(0, device.Parameters["DEBUG_UART"]);
                Assert.Equal(0, device.Parameters["ASCANS_PER_ACK"]);
                a1560.Disconnect();
                Assert.False(a1560.Connected);
            }
        }

        [Fact]
        public void ParametersGoToTheDevice()
        {
            Connected((device, a1560) =>
            {
                // The key is the requested dB and the value is the expected coarse and fine split.
                // For example, 30 becomes 20 + 10, and 5 becomes 0 + 5. A request of 100 is stored
                // as 40 + 40, so GainDb then reads 80, and -30 becomes -20 + 0. The read-back is
                // checked against the sum, not the request.
                var gains = new Dictionary<int, int[]> { { 30, new[] { 20, 10 } }, { 100, new[] { 40, 40 } }, { -30, new[] { -20, 0 } }, { 5, new[] { 0, 5 } } };
                foreach (var gain in gains)
                {
                    a1560.GainDb = gain.Key;
                    Assert.Equal(gain.Value, new[] { device.Parameters["COARSE_GAIN_DB"], device.Parameters["FINE_GAIN_DB"] });
                    Assert.Equal(gain.Value.Sum(), a1560.GainDb);
                }

                a1560.InputFilterNumber = 3;
                a1560.SamplingFrequencyMhz = 50;
                // 33 MHz is expected to be rejected while 50 is accepted; the test does not pin
                // down which other rates are allowed.
                Assert.Throws<ArgumentOutOfRangeException>(() => a1560.SamplingFrequencyMhz = 33);
                a1560.VectorLengthSamples = 512;
                a1560.AveragingFactor = 8;
                a1560.AveragingPeriodNs = 200;
                a1560.AveragingRandomValueNs = 20;
                // A burst period of 250 ns is expected to read back as a BurstFrequencyKhz of 4000
                // (1 / 250 ns = 4 MHz). It is 4000, not 250, that is written to the device as
                // PULSE_KHZ. A period of 0 must throw.
                a1560.BurstPeriodNs = 250;
                Assert.Throws<ArgumentOutOfRangeException>(() => a1560.BurstPeriodNs = 0);
                a1560.BurstLengthNumber = 4;
                a1560.BurstDampDurationNs = 100;
                a1560.TransducerMode = 1;
                Assert.Equal(new[] { 3, 50, 512, 8, 200, 20, 4000, 250, 4, 100, 1 }, new[] { a1560.InputFilterNumber, a1560.SamplingFrequencyMhz, a1560.VectorLengthSamples,
                    a1560.AveragingFactor, a1560.AveragingPeriodNs, a1560.AveragingRandomValueNs, a1560.BurstFrequencyKhz, a1560.BurstPeriodNs,
                    a1560.BurstLengthNumber, a1560.BurstDampDurationNs, a1560.TransducerMode });
                // This is the same list as the one above, minus the burst period, which has no
                // device parameter of its own. BurstLengthNumber 4 is expected under
                // PULSE_HALF_CYCLES.
                Assert.Equal(new[] { 3, 50, 512, 8, 200, 20, 4000, 4, 100, 1 }, new[] { "HIPASS_FILTER_NO", "SAMPLING_MHZ", "ASCAN_SAMPLES", "ACC_COUNT",
                    "ACC_INTERVAL_NS", "ACC_RANDOM_NS", "PULSE_KHZ", "PULSE_HALF_CYCLES", "PULSE_DAMP_NS", "PULSE_INVERTED" }.Select(p => device.Parameters[p]));

                a1560.PulseVoltage = 150;
                Assert.Equal(150, device.Parameters["PULSE_VPP"]);
                Assert.Throws<ArgumentOutOfRangeException>(() => a1560.PulseVoltage = 500);

                // Off is expected to clear PULSE_ENABLED. Single is expected to set both
                // PULSE_ENABLED and RXTX_COMBINED, and each type must read back unchanged.
                a1560.TransducerType = (int)TransducerTypes.Off;
                Assert.Equal(0, device.Parameters["PULSE_ENABLED"]);
                Assert.Equal((int)TransducerTypes.Off, a1560.TransducerType);
                a1560.TransducerType = (int)TransducerTypes.Single;
                Assert.Equal(new[] { 1, 1 }, new[] { device.Parameters["PULSE_ENABLED"], device.Parameters["RXTX_COMBINED"] });
                Assert.Equal((int)TransducerTypes.Single, a1560.TransducerType);
            });
        }

        [Fact]
        public void TriggeringModesWriteSlaveAndSynchronization()
        {
            Connected((device, a1560) =>
            {
                // 99 µs is expected to be rejected; the Slave row below shows 100 µs on the
                // device.
                Assert.Throws<ArgumentOutOfRangeException>(() => a1560.TriggeringIntervalUs = 99);
                var modes = new Dictionary<TriggeringModeType, int[]> // IS_SLAVE, SYNC_SOURCE, MEAS_INTERVAL_US
                {
                    { TriggeringModeType.Ctp, new[] { 1, 1, 1000 } }, { TriggeringModeType.Sensor, new[] { 1, 2, 1000 } },
                    { TriggeringModeType.Pulse, new[] { 1, 3, 1000 } }, { TriggeringModeType.Slave, new[] { 0, 3, 100 } },
                };
                foreach (var mode in modes)
                {
                    // Each mode must read back as itself and write its row. Only Slave clears
                    // IS_SLAVE, and the three master modes all carry 1000 µs.
                    a1560.TriggeringMode = (int)mode.Key;
                    Assert.Equal((int)mode.Key, a1560.TriggeringMode);
                    Assert.Equal(mode.Value, new[] { device.Parameters["IS_SLAVE"], device.Parameters["SYNC_SOURCE"], device.Parameters["MEAS_INTERVAL_US"] });
                }
                // In Timed mode the interval set beforehand is expected on the device with
                // SYNC_SOURCE 0. A later interval change must reach the device at once, without
                // setting the mode again.
                a1560.TriggeringIntervalUs = 2500;
                a1560.TriggeringMode = (int)TriggeringModeType.Timed;
                Assert.Equal(new[] { 1, 0, 2500 }, new[] { device.Parameters["IS_SLAVE"], device.Parameters["SYNC_SOURCE"], device.Parameters["MEAS_INTERVAL_US"] });
                a1560.TriggeringIntervalUs = 3000;
                Assert.Equal(3000, device.Parameters["MEAS_INTERVAL_US"]);

                a1560.Start();
                // Changing the mode while acquisition runs must throw, and the same change must
                // succeed after Stop.
                Assert.Throws<InvalidOperationException>(() => a1560.TriggeringMode = (int)TriggeringModeType.Manual);
                a1560.Stop();
                a1560.TriggeringMode = (int)TriggeringModeType.Manual;
                // Manual mode is expected to keep IS_SLAVE 1 and leave the last interval, 3000 µs,
                // on the device. SYNC_SOURCE is not checked here.
                Assert.Equal(new[] { 1, 3000 }, new[] { device.Parameters["IS_SLAVE"], device.Parameters["MEAS_INTERVAL_US"] });
            });
        }

        [Fact]
        public void AcquisitionDeliversVectors()
        {
            Connected((device, a1560) =>
            {
                var received = new List<AcquisitionData>();
                a1560.DataReceived += data => { lock (received) received.Add(data); };
                a1560.TriggeringIntervalUs = 1000;
                a1560.TriggeringMode = (int)TriggeringModeType.Timed;
                a1560.VectorLengthSamples = 256;

                a1560.Start();
                // The vector length is locked while acquisition runs.
                Assert.Throws<InvalidOperationException>(() => a1560.VectorLengthSamples = 128);
                Assert.True(Ports.WaitFor(() => received.Count >= 5));
                int vectorRate = a1560.CurrentVectorRate, bitRate = a1560.CurrentBitRate; // in the first second: all that came
                Assert.True(vectorRate >= 5);
                // Each vector is counted as 28 bytes plus 2 bytes per sample, in bits. With 256
                // samples that is (28 + 512) × 8 = 4320 bits, so 5 vectors need at least 21600
                // bits per second.
                Assert.True(bitRate >= vectorRate * (28 + 2 * 256) * 8);
                a1560.Stop();
                Assert.False(device.Running);
                lock (received)
                {
                    Assert.All(received, data => Assert.Equal(256, data.Vector.Length));
                    // Ids are expected to be consecutive from 0, with no gaps or repeats.
                    Assert.Equal(Enumerable.Range(0, received.Count), received.Select(d => d.Id));
                    // The first entry of Ctp is expected to follow the vector id (4 for the fifth
                    // vector), with the other two at 0.
                    Assert.Equal(new[] { 4, 0, 0 }, received[4].Ctp);
                    Assert.Equal(1000, received[0].Vector.Max(v => Math.Abs((int)v))); // 100 Vpp at 20 dB
                }

                // After Flush, ids are expected to start again at 0. In Manual mode each Start
                // must deliver exactly one vector: two Starts give ids 0 and 1, and nothing more
                // arrives in the next 50 ms.
                a1560.Flush();
                a1560.TriggeringMode = (int)TriggeringModeType.Manual;
                received.Clear();
                a1560.Start();
                a1560.Start();
                Assert.True(Ports.WaitFor(() => received.Count == 2));
                Assert.Equal(new[] { 0, 1 }, received.Select(d => d.Id));
                System.Threading.Thread.Sleep(50);
                Assert.Equal(2, received.Count);

                // a length change with a frame of the old length still in flight (the device sends it after the change)
                a1560.VectorLengthSamples = 128;
                device.Parameters["ASCAN_SAMPLES"] = 256;
                a1560.Start();
                device.Parameters["ASCAN_SAMPLES"] = 128;
                a1560.Start();
                // Ids 0 and 1 were used above, so id 2 is the frame sent with 256 samples and id 3
                // is the first frame at 128. The wait accepts only id 3 at full length with its
                // 1000 peak, so the client must still decode correctly after the mismatched frame.
                Assert.True(Ports.WaitFor(() => { lock (received) return received.Any(d => d.Id == 3 && d.Vector.Length == 128 && d.Vector.Max(v => Math.Abs((int)v)) == 1000); }));
            });

            // a frame cut short: an invalid vector of the samples that came
            var cut = new A1560V01AcousticInspectionVector(new byte[A1560V01AcousticInspectionVector.CalcVectorBytesCount(4) - 3], 4);
            // At 2 bytes per sample, 3 missing bytes leave the last sample missing and the one
            // before it half-filled. The cut vector must be marked invalid and keep only the 2
            // whole samples.
            Assert.False(cut.IsValid);
            Assert.Equal(2, cut.Count);
        }

        [Fact]
        public void TgcCurveAndNewIpGoToTheDevice()
        {
            Connected((device, a1560) =>
            {
                // The curve is expected to span tgcPointsCount entries at 100 entries per µs. In
                // this example, 0 µs maps to index 0, 10 µs to index 1000, and 5 µs to index 500.
                a1560.TgcCurve = new[] { new TgcPoint { OffsetUs = 0, GainDb = 0 }, new TgcPoint { OffsetUs = 10, GainDb = 20 } };
                Assert.Equal(A1560.tgcPointsCount, device.TgcCurve.Length);
                Assert.Equal(A1560.tgc0DbValue, device.TgcCurve[0]);
                Assert.Equal(A1560.tgc0VoltsValue, device.TgcCurve[10 * 100]);
                // The point halfway between 0 dB and 20 dB must be the mean of the two device
                // values, so the client interpolates linearly between TGC points.
                Assert.Equal((A1560.tgc0DbValue + A1560.tgc0VoltsValue) / 2, device.TgcCurve[5 * 100]);
                // After the last point the curve holds that point's value up to the final entry.
                // Writing the curve must leave ASCAN_SAMPLES at 1024.
                Assert.Equal(A1560.tgc0VoltsValue, device.TgcCurve[A1560.tgcPointsCount - 1]);
                Assert.Equal(1024, device.Parameters["ASCAN_SAMPLES"]);
                // An offset of 2000 µs lies beyond the curve and must be rejected, as must a gain
                // of 41 dB.
                Assert.Throws<ArgumentOutOfRangeException>(() => a1560.TgcCurve = new[] { new TgcPoint { OffsetUs = 2000 } });
                Assert.Throws<ArgumentOutOfRangeException>(() => a1560.TgcCurve = new[] { new TgcPoint { GainDb = 41 } });

                a1560.TgcActive = true;
                Assert.True(a1560.TgcActive);
                a1560.TgcActive = false;
                Assert.False(a1560.TgcActive);

                // The new address must arrive at the device as the same dotted string.
                a1560.SetNewIp("10.0.0.7");
                Assert.Equal("10.0.0.7", device.Ip);
            });
        }
    }
}
