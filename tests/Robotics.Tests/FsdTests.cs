/*
 * Checks the FastSendDriver client and its byte format. One test runs an FSDClient against a local
 * FSD server. It sets rate, mode, raster size and adjustment, scans for 60 ms and unregisters,
 * checking events, timestamps and position data along the way. The other tests build every request
 * datagram and parse hand-made answers. Answer writes the same layout the requests use: four ASCII
 * name bytes, a 32-bit payload length, then 32-bit values. Both the typed response classes and
 * FSDState read that layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DeviceStandIns;
using FastSendDriver;
using FastSendDriver.Enumerations;
using FastSendDriver.Requests;
using FastSendDriver.Responces;
using Xunit;

namespace Robotics.Tests
{
    public class FsdTests
    {
        [Fact]
        public void ClientRegistersSetsReadsScansAndUnregisters()
        {
            using (var fsd = new FsdStandIn(0))
            {
                int started = -1, stopped = -1;
                var positions = new List<PositionData>();
                // The local port comes from Ports.Free. The client already talks to the server
                // once it is constructed: Version answers and the server counts one client before
                // Connect or Register is called.
                using (var client = new FSDClient("127.0.0.1", fsd.Port, Ports.Free()))
                {
                    client.OnScanStarted += t => started = t;
                    client.OnScanStopped += t => stopped = t;
                    client.OnPositionDataReceived += positions.Add;
                    var fail = true; // a handler that throws once: the client goes on receiving
                    client.OnReceived += d => { if (fail) { fail = false; throw new InvalidOperationException("handler"); } };

                    Assert.Equal("5.2:17", client.Version);
                    Assert.Equal(1, fsd.ClientCount);
                    // Each getter returns the very instance that was set (Assert.Same), so FSDRate
                    // and FSDMode values are shared objects compared by reference.
                    client.Rate = FSDRate.Rate_4ms;
                    Assert.Same(FSDRate.Rate_4ms, client.Rate);
                    client.Mode = FSDMode.PGM;
                    Assert.Same(FSDMode.PGM, client.Mode);
                    client.RasterSize = 2500;
                    Assert.Equal(2500, client.RasterSize);
                    client.AdjustmentFactor = 200;
                    Assert.Equal(200, client.AdjustmentFactor);
                    client.Connect(); // reconnects on the same local port
                    client.Register();

                    client.ScanOn();
                    // The OnScanStarted handler has run by the time ScanOn returns, and it got the
                    // same timestamp that ScanOnTimestamp keeps.
                    Assert.Equal(client.ScanOnTimestamp, started);
                    // At Rate_4ms, 60 ms leaves time for position data to arrive before it is
                    // read.
                    System.Threading.Thread.Sleep(60);
                    var position = client.PositionData;
                    Assert.True(position.IOS.IsScanActive);
                    Assert.Same(FSDMode.PGM, position.IOS.CurrentMode);
                    // With raster size 2500, Count is X integer-divided by 2500; for example, X =
                    // 6000 would give Count 2.
                    Assert.True(position.X >= 6000);
                    Assert.Equal(position.X / 2500, position.Count);
                    // PositionData is the same object last handed to OnPositionDataReceived, not a
                    // copy.
                    Assert.Same(position, positions.Last());
                    client.ScanOff();
                    // The stop timestamp lies at least 60 after the start timestamp, matching the
                    // length of the sleep.
                    Assert.True(stopped >= started + 60);
                    Assert.Equal(stopped, client.ScanOffTimestamp);
                    Assert.False(client.PositionData.IOS.IsScanActive);
                    client.Unregister();
                    // Once the client is unregistered the server no longer answers, so reading
                    // Version ends in a TimeoutException.
                    Assert.Throws<TimeoutException>(() => client.Version);
                    client.Disconnect(); // and once more when disposed
                }
                // The server notices the client leaving asynchronously, so the count is polled.
                Assert.True(Ports.WaitFor(() => fsd.ClientCount == 0));
            }
        }

        [Fact]
        public void RequestsBuildTheirDatagrams()
        {
            var requests = new RequestCommandBase[]
            {
                new HelloRequest(), new StopRequest(), new VersionRequest(), new ScanOnRequest(), new ScanOffRequest(), new SyncRequest(),
                new PositionDataRequest(), new OriginRequest(), new SamplingRateGetRequest(), new ModeGetRequest(), new RasterSizeGetRequest(),
                new AdjustmentGetRequest(), new SamplingRateSetRequest(FSDRate.Rate_12ms), new ModeSetRequest(FSDMode.PGM),
                new RasterSizeSetRequest(2500), new AdjustmentSetRequest(200),
            };
            foreach (var request in requests)
            {
                var datagram = request.GetDatagram();
                // Bytes 0 to 3 spell the name of the function code in ASCII.
                Assert.Equal(request.FunctionCode.Name, Encoding.ASCII.GetString(datagram, 0, 4));
                // Bytes 4 to 7 hold the payload length, which is the datagram length less the
                // 8-byte header.
                Assert.Equal(datagram.Length - 8, BitConverter.ToInt32(datagram, 4));
            }
            // The last four requests are the setters, and each carries its value as the first
            // payload integer at offset 8. Rate_12ms is sent as 12 and PGM as 1, while 2500 and
            // 200 go as given.
            Assert.Equal(new[] { 12, 1, 2500, 200 }, requests.Skip(12).Select(r => BitConverter.ToInt32(r.GetDatagram(), 8)));
            // SyncRequest has no payload, only the 8-byte header.
            Assert.Equal(8, new SyncRequest().GetDatagram().Length);
        }

        [Fact]
        public void SetRequestsRefuseInvalidValues()
        {
            // Null rate and mode, a zero raster, and adjustments of -200 and 5001 are refused at
            // construction, while 2500 and 200 are accepted above.
            Assert.Throws<ArgumentOutOfRangeException>(() => new SamplingRateSetRequest(null));
            Assert.Throws<ArgumentOutOfRangeException>(() => new RasterSizeSetRequest(0));
            Assert.Throws<ArgumentOutOfRangeException>(() => new ModeSetRequest(null));
            Assert.Throws<ArgumentOutOfRangeException>(() => new AdjustmentSetRequest(-200));
            Assert.Throws<ArgumentOutOfRangeException>(() => new AdjustmentSetRequest(5001));
        }

        public static byte[] Answer(string name, params int[] values)
        {
            // Name bytes come first, then the payload length (4 per value), then each value as
            // BitConverter writes it. For example, Answer("IGRD", 2500) is 12 bytes with a length
            // field of 4.
            return Encoding.ASCII.GetBytes(name).Concat(BitConverter.GetBytes(values.Length * 4)).Concat(values.SelectMany(BitConverter.GetBytes)).ToArray();
        }

        [Fact]
        public void ResponsesParseEveryAnswer()
        {
            Assert.Same(FSDRate.Rate_6ms, new SamplingRateResponce(Answer("ISCR", 6)).Rate);
            // IMOD 0 reads as TBM; the state test below shows 1 reading as PGM.
            Assert.Same(FSDMode.TBM, new ModeResponce(Answer("IMOD", 0)).Mode);
            Assert.Equal(2500, new RasterSizeResponce(Answer("IGRD", 2500)).Raster);
            Assert.Equal(-300, new AdjustmentFactorResponce(Answer("IADJ", -300)).Adjustment);
            Assert.Equal(1234, new ScanOnResponce(Answer("SCN1", 1234)).TimeStamp);
            Assert.Equal(5678, new ScanOffResponce(Answer("SCN0", 5678)).TimeStamp);
            // The first value packs major into its low 16 bits and minor into the high ones, so 2
            // + (3 << 16) gives 2 and 3. The second value is the build, 44.
            var version = new VersionResponce(Answer("VERS", 2 + (3 << 16), 44));
            Assert.Equal(new[] { 2, 3, 44 }, new[] { version.Major, version.Minor, version.Build });
            Assert.Same(Packettype.VERS, version.FunctionCode);

            // The POSD payload alternates a key and a value, and each key names the field it
            // fills. For example, key 1 gives X = 10, 0x10001 gives A1 = 1, and 0x4000 gives the
            // I/O status register 1 | 32 | 64.
            var position = new PositionDataResponce(Answer("POSD", 1, 10, 2, 20, 4, 30, 16, 40, 32, 50, 64, 60, 0x10001, 1, 0x10006, 6, 129, 7, 134, 12,
                0x400, 3, 0x800, 4, 0x1000, 5, 0x2000, 6, 0x4000, 1 | 32 | 64, 0x8000, 8, 0x10000, 9)).PositionData;
            Assert.Equal(new int?[] { 10, 20, 30, 40, 50, 60, 1, 6, 7, 12 }, new[] { position.X, position.Y, position.Z, position.A, position.B, position.C, position.A1, position.A6, position.E1, position.E6 });
            Assert.Equal(new int?[] { 3, 4, 5, 6, 8, 9 }, new[] { position.Status, position.Count, position.Tick, position.Time, position.GPR, position.Vaxis });
            Assert.True(position.IOS.IsScanActive);
            Assert.Same(FSDMode.PGM, position.IOS.CurrentMode);
            Assert.True(position.IOS.IsSyncIn);

            // A register of 16 reads as idle, not in sync and in TBM mode. A register of 0 has no
            // readable mode and throws, and null gives null flags.
            var idle = new IOStatusRegister(16);
            Assert.False(idle.IsScanActive);
            Assert.False(idle.IsSyncIn);
            Assert.Same(FSDMode.TBM, idle.CurrentMode);
            Assert.Throws<Exception>(() => new IOStatusRegister(0).CurrentMode);
            Assert.Null(new IOStatusRegister(null).IsScanActive);
        }

        [Fact]
        public void StateFollowsTheAnswers()
        {
            var state = new FSDState();
            foreach (var answer in new[] { Answer("ISCR", 2), Answer("IMOD", 1), Answer("IGRD", 700), Answer("IADJ", 150), Answer("VERS", 1, 9), Answer("SCN1", 100) })
                state.ParseIngoingCommand(answer);
            Assert.Same(FSDRate.Rate_2ms, state.Rate);
            Assert.Same(FSDMode.PGM, state.Mode);
            Assert.Equal(700, state.RasterSize);
            Assert.Equal(150, state.AdjustmentFactor);
            // In VERS 1, 9 the high half of 1 is 0, so minor is 0, which gives 1.0:9.
            Assert.Equal("1.0:9", state.Version);
            Assert.True(state.Active);
            Assert.Equal(100, state.ScanOnTimestamp);

            // A position answer carrying only key 1 still yields X, so a POSD answer need not
            // contain every field.
            state.ParseIngoingCommand(Answer("POSD", 1, 42));
            Assert.Equal(42, state.PositionData.X);
            // SCN0 clears Active and keeps its value as the stop timestamp.
            state.ParseIngoingCommand(Answer("SCN0", 250));
            Assert.False(state.Active);
            Assert.Equal(250, state.ScanOffTimestamp);
        }
    }
}
