using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DeviceStandIns;
using FastSendDriver.Enumerations;
using Trg0314;
using Trg0314.Properties;
using TrigerAlgorithm;
using Xunit;

namespace Robotics.Tests
{
    public class Trg0314WrapperTests
    {
        /// <summary>
        /// Settings.Default is global, so each test must call this before constructing its wrapper.
        /// Otherwise one test's flags would leak into the next.
        /// </summary>
        private static void Automatic(bool ctp, bool fsd, bool pt, int selectionAlgorithm = 3)
        {
            Settings.Default.AutomaticModeCTP = ctp;
            Settings.Default.AutomaticModeFSD = fsd;
            Settings.Default.AutomaticModePT = pt;
            Settings.Default.DataSelectionAlgorithm = selectionAlgorithm;
            Settings.Default.TRG0314LandaliaPort = Ports.Free().ToString();
            // The setting is stored as a string, and "True" lets Connect fall back to the
            // emulator.
            Settings.Default.TRG0314StartEmulatorIfRealTrgUnreachable = "True";
        }

        [Fact]
        public void UnreachableBoardStartsTheEmulatorAndStartsStopsByHand()
        {
            // Nothing listens on the free ports, so Connect falls back to the emulator, which then
            // reports as connected and reachable.
            Automatic(false, false, false);
            using (var wrapper = new TRG0314Wrapper { IP = "127.0.0.1", CommandPort = Ports.Free(), DataPort = Ports.Free() })
            {
                wrapper.Connect();
                Assert.True(wrapper.Trg0314Client.Connected);
                Assert.True(wrapper.Trg0314Client.IsReachable());
                var errors = new List<string>();
                wrapper.ErrorOccured += errors.Add;
                wrapper.Trg0314Client.QeiSkipPoints = 4; // the emulator answers CTP commands only
                // A missing answer is reported through ErrorOccured rather than thrown.
                Assert.Contains(errors, e => e.Contains("no answer to QEI.SKIP_POINTS"));

                // A multiplicity of 0 throws IndexOutOfRangeException, while 2 is accepted.
                Assert.Throws<IndexOutOfRangeException>(() => wrapper.RasterMultiplicity = 0);
                wrapper.RasterMultiplicity = 2;
                wrapper.Params = new Parameters { Mode = 0, PRR = 100, PacketIdIncr = 1, WaitForLandalia = 0, RasterMultiplicity = 1 };
                wrapper.Start();
                Assert.True(wrapper.Trg0314Client.CtpActive);
                Assert.True(Ports.WaitFor(() => wrapper.LastPosition != null));
                // Stop leaves the client neither connected nor reachable.
                wrapper.Stop();
                Assert.False(wrapper.Trg0314Client.Connected);
                Assert.False(wrapper.Trg0314Client.IsReachable());
            }
        }

        [Fact]
        public void AutomaticStartRelaysFsdAndStartsPt()
        {
            Automatic(false, true, true);
            // Set back to 300 after the using block, so later tests do not see 250.
            Settings.Default.FSDAdjustmentFactor = 250;
            using (var fsd = new FsdStandIn(0))
            using (var board = new Trg0314StandIn(0, 0))
            using (var wrapper = new TRG0314Wrapper { IP = "127.0.0.1", CommandPort = board.CommandPort, DataPort = board.DataPort })
            {
                wrapper.Connect();
                // a probe's line is answered on the probe; once it closes, the client still hears its own answers
                using (var probe = new TcpClient("127.0.0.1", board.CommandPort))
                {
                    // "CTP.PRR\r\n" is exactly 9 bytes. Without a parameter it reads the current
                    // PRR.
                    probe.GetStream().Write(Encoding.ASCII.GetBytes("CTP.PRR\r\n"), 0, 9);
                    // A 2000 ms timeout makes a missing answer fail the read instead of hanging.
                    probe.GetStream().ReadTimeout = 2000;
                    Assert.Equal("OK CTP.PRR 0", new StreamReader(probe.GetStream()).ReadLine());
                }
                var client = wrapper.Trg0314Client;
                client.CommFsdIp = IPAddress.Loopback;
                client.CommFsdRemotePort = (ushort)fsd.Port;
                client.CommFsdLocalPort = (ushort)Ports.Free();

                wrapper.StartTriggerAutomatic();
                Assert.True(Ports.WaitFor(() => client.FsdState.Active && client.FsdState.AdjustmentFactor == 250));
                Assert.Same(FSDMode.PGM, client.FsdState.Mode);
                Assert.Equal(1, fsd.Mode);
                Assert.Equal(1, fsd.ClientCount);
                Assert.Contains("PT", board.Running);
                Assert.Contains("FSD", board.Running);
                Assert.DoesNotContain("CTP", board.Running);

                wrapper.StopTriggerAutomatic();
                // Stopping disconnects the FSD client, empties the board's running list and closes
                // the wrapper's client.
                Assert.True(Ports.WaitFor(() => fsd.ClientCount == 0));
                Assert.Empty(board.Running);
                Assert.False(client.Connected);
            }
            Settings.Default.FSDAdjustmentFactor = 300;
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void RasterModeLoadsTheSrcRasterAndSelectsFromTheStream(int selectionAlgorithm)
        {
            // CTP alone starts automatically. The theory runs selection algorithms 1 and 3.
            Automatic(true, false, false, selectionAlgorithm);
            using (var temp = new TempFolder())
            using (var board = new Trg0314StandIn(0, 0))
            using (var wrapper = new TRG0314Wrapper { IP = "127.0.0.1", CommandPort = board.CommandPort, DataPort = board.DataPort })
            {
                var src = temp.File("raster.src");
                File.WriteAllText(src, SrcFileTests.MeanderProgram);
                var lines = new List<List<TriggerResultPoint>>();
                var portions = new List<TriggerResultPoint>();
                wrapper.OnNewCoordinatesLine += l => lines.Add(l.ToList());
                wrapper.OnNewCoordinatesPortion += portions.AddRange;
                // Mode 2 loads the raster from RasterPathFine. Trigger ids start at 50 and step by
                // 1.
                wrapper.Params = new Parameters { Mode = 2, PRR = 100, PacketIdStart = 50, PacketIdIncr = 1, RasterMultiplicity = 1, RasterPathFine = src };

                wrapper.StartTriggerAutomatic();
                // the raster goes to the board in the robot's (meander) order, each record with its row and column
                Assert.True(Ports.WaitFor(() => wrapper.LastPosition != null && wrapper.LastPosition.Ctp_packet_id >= 56));
                // Keys are row << 32 plus column. Row 1 goes out with columns 2, 1, 0.
                Assert.Equal(new[] { 0L, 1, 2, (1L << 32) + 2, (1L << 32) + 1, 1L << 32 }, board.Raster.Select(r => r.Key));
                Assert.Equal(new[] { 0f, 10f, 20f, 20f, 10f, 0f }, board.Raster.Select(r => r.Value[0]));
                // X 0 and Y 5 are the last position reported.
                Assert.Equal(0f, wrapper.LastPosition.Ctp_x);
                Assert.Equal(5f, wrapper.LastPosition.Ctp_y);

                if (selectionAlgorithm == 1)
                {
                    // Algorithm 1 raises one whole line: trigger ids 50 to 52 paired with the
                    // row-0 raster ids 0 to 2.
                    Assert.Equal(new long[] { 50, 51, 52 }, lines.Single().Select(p => p.TrgId));
                    Assert.Equal(new long[] { 0, 1, 2 }, lines.Single().Select(p => p.Id));
                }
                else
                    Assert.Equal(new[] { 50L, 51, 53, 54 }, portions.Select(p => p.TrgId));
                wrapper.StopTriggerAutomatic();
                Assert.False(wrapper.Trg0314Client.Connected);
            }
        }
    }
}
