using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using DeviceStandIns;
using ParameterProperties;
using PortClientLibrary;
using Utilities;
using ValidValueRange;
using Xunit;

namespace Robotics.Tests
{
    public class ParameterFrameworkTests
    {
        private class Parameter : ParameterProp
        {
            private readonly string _mnemonic;
            public Parameter(string mnemonic, bool setterOnly = false)
            {
                _mnemonic = mnemonic;
                HasSetterOnly = setterOnly;
                // Writes are checked against this range first: 41 throws, and the device keeps the
                // value it had.
                ValidValueSet = new ValidValueRangeInt(0, 40);
            }
            protected override string Mnemonic => _mnemonic;
        }

        private class FloatParameter : ParameterPropFloat
        {
            protected override string Mnemonic => "FLOAT";
            public string ToProtocol(float value) => ConvertToProtocolValue(value);
            public float FromProtocol(string value) => ConvertFromProtocolValue(value);
        }

        [Fact]
        public void ParametersReadWriteAndRefuseThroughTheCommander()
        {
            // With no Commander set, Read fails with an IOException.
            Assert.Throws<IOException>(() => new Parameter("FINE_GAIN_DB").Read());
            using (var device = new A1560StandIn())
            using (var commander = new PortCommander("127.0.0.1", 15600))
            {
                var gain = new Parameter("FINE_GAIN_DB") { Commander = commander };
                gain.Write(12);
                Assert.Equal(12, device.Parameters["FINE_GAIN_DB"]);
                device.Parameters["FINE_GAIN_DB"] = 7;
                // Read fetches the current value from the device, not the last value written, and
                // stores it in LastValue.
                Assert.Equal(7, gain.Read());
                Assert.Equal(7, gain.LastValue);

                Assert.Throws<ArgumentOutOfRangeException>(() => gain.Write(41)); // refused by the valid values, not sent
                Assert.Equal(7, device.Parameters["FINE_GAIN_DB"]);

                var setterOnly = new Parameter("NOT_READABLE", true) { Commander = commander };
                // Read on a setter-only parameter gives 0.
                Assert.Equal(0, setterOnly.Read());

                var unknown = new Parameter("NO_SUCH_PARAMETER") { Commander = commander };
                Assert.Throws<IOException>(() => unknown.Read());
                Assert.Throws<ArgumentOutOfRangeException>(() => unknown.Write(1)); // the device did not execute it
            }
        }

        [Fact]
        public void FloatParametersUseThePointWhateverTheCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes decimals with a comma, yet the protocol form uses a point in both
                // directions.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var parameter = new FloatParameter();
                Assert.Equal("2.5", parameter.ToProtocol(2.5f));
                Assert.Equal(0.125f, parameter.FromProtocol("0.125"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ProcessingQueueHandsItemsInOrderToItsWorker()
        {
            var queue = new ProcessingQueue<int>(-1, ThreadPriority.Normal, "test queue");
            var processed = new List<int>();
            var threads = new HashSet<string>();
            var release = new ManualResetEventSlim(false);
            queue.OnProcessData += item =>
            {
                // Item 0 holds the worker until it is released, so items 1 and 2 wait in the
                // queue.
                if (item == 0) release.Wait(5000);
                lock (processed) { processed.Add(item); threads.Add(Thread.CurrentThread.Name); }
            };
            queue.DoWork();

            queue.QueueData(0);
            queue.QueueData(1);
            queue.QueueData(2);
            Thread.Sleep(20); // the worker is held on item 0
            // ClearQueue drops 1 and 2 but not the item being processed, which completes after the
            // release.
            queue.ClearQueue();
            queue.QueueData(3);
            queue.QueueData(4);
            release.Set();
            Assert.True(Ports.WaitFor(() => { lock (processed) return processed.Count == 3; }));
            Assert.Equal(new[] { 0, 3, 4 }, processed);
            // Every item ran on a single thread, named by the third argument of the queue.
            Assert.Equal(new[] { "test queue" }, threads);

            queue.Stop();
            // After Stop, a newly queued item is not processed.
            queue.QueueData(5);
            Thread.Sleep(20);
            Assert.Equal(3, processed.Count);
            queue.Dispose();
        }
    }
}
