using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DeviceStandIns;
using FastSendDriver.Enumerations;
using FastSendDriver.Requests;
using Trg0314;
using Trg0314.Communication;
using Xunit;

namespace Robotics.Tests
{
    public class Trg0314ClientTests
    {
        /// <summary>
        /// ErrorOccured is hooked before Connect so that errors raised while connecting are
        /// collected as well.
        /// </summary>
        public static Trg0314Client Connect(Trg0314StandIn board, List<string> errors)
        {
            var client = new Trg0314Client { IP = "127.0.0.1", CommandPort = board.CommandPort, DataPort = board.DataPort };
            client.ErrorOccured += errors.Add;
            client.Connect();
            return client;
        }

        [Fact]
        public void ClientReachesConnectsAndDisconnects()
        {
            var errors = new List<string>();
            using (var board = new Trg0314StandIn(0, 0))
            {
                Assert.False(new Trg0314Client { IP = "127.0.0.1", CommandPort = Ports.Free(), DataPort = board.DataPort }.IsReachable());
                var client = Connect(board, errors);
                Assert.True(client.IsReachable());
                Assert.True(client.Connected);
                client.Disconnect();
                Assert.False(client.Connected);

                // a connect that failed, then one that succeeds: each answer is taken once
                client = new Trg0314Client { IP = "127.0.0.1", CommandPort = board.CommandPort, DataPort = Ports.Free() };
                // The command port is correct but the data port is not, so Connect throws; the
                // same object is then connected after DataPort is corrected.
                Assert.ThrowsAny<SocketException>(() => client.Connect());
                client.DataPort = board.DataPort;
                client.Connect();
                int answers = 0;
                client.OnCommandAnswerReceived += m => answers++;
                client.CtpPrr = 100;
                // The pause leaves time for a second answer to the single command to arrive before
                // the count is checked.
                System.Threading.Thread.Sleep(50);
                Assert.Equal(1, answers);
                client.Disconnect();
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void CommanderAndDataListenerKeepToTheirAnswersAndPackets()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();

            // a line that came while no command waited is not the answer to the next command
            using (var commander = new Commander("127.0.0.1", ((IPEndPoint)device.LocalEndpoint).Port))
            {
                commander.Connect();
                using (var connection = device.AcceptTcpClient())
                {
                    var stream = connection.GetStream();
                    // line.Length serves as the byte count because ASCII encodes one byte per
                    // character.
                    Action<string> answer = line => stream.Write(Encoding.ASCII.GetBytes(line), 0, line.Length);
                    int lines = 0;
                    commander.OnPacketReceived += m => lines++;
                    answer("OK CTP.PRR 100\r\n");
                    // Waiting until the unsolicited line is counted makes sure it has been read
                    // before the command is sent.
                    Assert.True(Ports.WaitFor(() => lines == 1));
                    // SendReceive blocks until an answer comes, so it runs on a task while the
                    // test plays the device.
                    var reply = System.Threading.Tasks.Task.Run(() => commander.SendReceive("CTP.DELAY\r\n"));
                    Assert.Equal("CTP.DELAY", new StreamReader(stream).ReadLine());
                    answer("OK CTP.DELAY 7\r\n");
                    Assert.StartsWith("OK CTP.DELAY 7", reply.Result);
                }
            }

            // a handler that throws does not stop the packets; a part of a packet left does not hold up Disconnect
            var listener = new DataListener();
            var errors = new List<Exception>();
            var packets = new List<ulong>();
            listener.OnError += errors.Add;
            // The handler records the id before throwing, so both ids are kept even though the
            // first call throws.
            listener.OnPacketReceived += p => { packets.Add(p.Ctp_packet_id); if (packets.Count == 1) throw new InvalidOperationException("handler"); };
            listener.Connect("127.0.0.1", ((IPEndPoint)device.LocalEndpoint).Port);
            using (var connection = device.AcceptTcpClient())
            {
                // Two data packets with ids 5 and 6 are followed by 20 zero bytes, all sent in a
                // single write.
                var bytes = new[] { 5ul, 6ul }.SelectMany(id => new Trg0314DataMessage(1, 0, 0, id, 0, 0, 0, 0, 0, 0).GetPacketAsBytes()).Concat(new byte[20]).ToArray();
                connection.GetStream().Write(bytes, 0, bytes.Length);
                Assert.True(Ports.WaitFor(() => packets.Count == 2));
                Assert.Equal(new ulong[] { 5, 6 }, packets);
                Assert.IsType<InvalidOperationException>(errors.Single());
                // Running Disconnect on a task with a 5-second limit turns a hang into a failed
                // assertion.
                Assert.True(System.Threading.Tasks.Task.Run(() => listener.Disconnect()).Wait(5000)); // with the part of a packet still queued
            }
            device.Stop();
        }

        [Fact]
        public void NetworkSettingsAreSetAndReadBack()
        {
            var errors = new List<string>();
            using (var board = new Trg0314StandIn(0, 0))
            using (var client = Connect(board, errors))
            {
                client.CommIP = IPAddress.Parse("10.1.2.3");
                client.CommMask = IPAddress.Parse("255.255.240.0");
                client.CommGateway = IPAddress.Parse("10.1.0.254");
                client.CommFsdIp = IPAddress.Parse("10.1.2.9");
                client.CommCmdPort = 3000;
                client.CommDataPort = 3001;
                client.CommLandaliaPort = 3002;
                client.CommFsdLocalPort = 3003;
                client.CommFsdRemotePort = 3004;

                Assert.Equal(IPAddress.Parse("10.1.2.3"), client.CommIP);
                Assert.Equal(IPAddress.Parse("255.255.240.0"), client.CommMask);
                Assert.Equal(IPAddress.Parse("10.1.0.254"), client.CommGateway);
                Assert.Equal(IPAddress.Parse("10.1.2.9"), client.CommFsdIp);
                Assert.Equal(new ushort[] { 3000, 3001, 3002, 3003, 3004 },
                    new[] { client.CommCmdPort, client.CommDataPort, client.CommLandaliaPort, client.CommFsdLocalPort, client.CommFsdRemotePort });
                Assert.Equal(9, board.Value("COMM.FSD_IP4"));
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void CtpParametersStartStopAndReset()
        {
            var errors = new List<string>();
            using (var board = new Trg0314StandIn(0, 0))
            using (var client = Connect(board, errors))
            {
                client.CtpPrr = 100;
                client.CtpMode = 0;
                client.CtpPacketIdStart = 7;
                client.CtpPacketIdIncr = 3;
                client.CtpWaitForLandalia = 0;
                client.CtpShift = -5;
                client.CtpDelay = 1500;
                client.CtpSkipPoints = 1;
                // CtpPacketIdStart is cast so that every getter fits into one long? array for a
                // single comparison.
                Assert.Equal(new long?[] { 100, 0, 7, 3, 0, -5, 1500, 1 }, new long?[] { client.CtpPrr, client.CtpMode, (long?)client.CtpPacketIdStart,
                    client.CtpPacketIdIncr, client.CtpWaitForLandalia, client.CtpShift, client.CtpDelay, client.CtpSkipPoints });
                Assert.Equal(1500, board.Value("CTP.DELAY"));

                var packets = new List<Trg0314DataMessage>();
                client.OnPacketReceived += packets.Add;
                client.CtpStart();
                Assert.True(client.CtpActive);
                Assert.True(Ports.WaitFor(() => packets.Count >= 3));
                client.CtpStop();
                Assert.False(client.CtpActive);
                // Ids start at CtpPacketIdStart and grow by CtpPacketIdIncr: 7, then 7 + 3 = 10,
                // then 10 + 3 = 13.
                Assert.Equal(new ulong[] { 7, 10, 13 }, packets.Take(3).Select(p => p.Ctp_packet_id));
                int count = packets.Count;
                // No more packets may arrive after CtpStop; the 50 ms pause gives any late packet
                // time to show.
                System.Threading.Thread.Sleep(50);
                Assert.Equal(count, packets.Count);

                client.CtpReset();
                // CtpReset brings CTP.DELAY on the board back from 1500 to 0.
                Assert.Equal(0, board.Value("CTP.DELAY"));
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void CtppQeiPtAndGpio()
        {
            var errors = new List<string>();
            using (var board = new Trg0314StandIn(0, 0))
            using (var client = Connect(board, errors))
            {
                client.CtppPrr = 200;
                client.CtppPtOffset = 3;
                client.CtppConfigure();
                client.CtppDebugStart();
                Assert.Equal(new uint?[] { 200, 3 }, new[] { client.CtppPrr, client.CtppPtOffset });
                Assert.Contains("CTPP", board.Running);
                client.CtppDebugStop();
                Assert.DoesNotContain("CTPP", board.Running);

                client.QeiSkipPoints = 4;
                Assert.Equal(4u, client.QeiSkipPoints);
                client.QeiStart();
                Assert.True(client.QeiActive);
                Assert.Contains("QEI", board.Running);
                client.QeiStop();
                client.QeiReset();
                Assert.DoesNotContain("QEI", board.Running);

                client.PtStart();
                Assert.Contains("PT", board.Running);
                client.PtStop();
                Assert.DoesNotContain("PT", board.Running);

                client.GpioChange(3, true);
                client.GpioChange(5, true);
                client.GpioChange(3, false);
                // Setting 3, setting 5 and then clearing 3 leaves only bit 5, which is a mask of
                // 32.
                Assert.Equal(1 << 5, board.Gpio);
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void FsdCommandsAreRelayedAndTheirAnswersKept()
        {
            var errors = new List<string>();
            using (var fsd = new FsdStandIn(0))
            using (var board = new Trg0314StandIn(0, 0))
            using (var client = Connect(board, errors))
            {
                // The client is pointed at the FsdStandIn, using its address and its port as the
                // remote port, with a free local port.
                client.CommFsdIp = IPAddress.Loopback;
                client.CommFsdRemotePort = (ushort)fsd.Port;
                client.CommFsdLocalPort = (ushort)Ports.Free();

                client.FsdCommand(new HelloRequest());
                client.FsdCommand(new SamplingRateSetRequest(FSDRate.Rate_4ms));
                // FSD answers arrive asynchronously, so the rate is awaited; by then the Version
                // from the earlier HelloRequest is expected to be set.
                Assert.True(Ports.WaitFor(() => client.FsdState.Rate == FSDRate.Rate_4ms));
                Assert.Equal("5.2:17", client.FsdState.Version);
                Assert.Equal(4, fsd.Rate);

                client.FsdStart();
                Assert.True(Ports.WaitFor(() => client.FsdState.Active));
                // A ScanOffRequest sent through FsdCommand also clears FsdState.Active, and this
                // happens before FsdStop is called.
                client.FsdCommand(new ScanOffRequest());
                Assert.True(Ports.WaitFor(() => !client.FsdState.Active));
                client.FsdStop();
                Assert.False(client.FsdActive);
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void RasterIsLoadedAndStreamedInRasterMode()
        {
            var errors = new List<string>();
            using (var board = new Trg0314StandIn(0, 0))
            using (var client = Connect(board, errors))
            {
                // The raster has two lines of two points, and each point is given as X, Y, Z, A,
                // B, C.
                var raster = new List<List<List<double>>>
                {
                    new List<List<double>> { new List<double> { 0, 0, 1, 0, 90, 0 }, new List<double> { 10.5, 0, 1, 0, 90, 0 } },
                    new List<List<double>> { new List<double> { 10.5, 5, 1, 0, 90, 0 }, new List<double> { 0, 5, 1, 0, 90, -1.25 } },
                };
                client.RasterReset();
                client.RasterK = 2;
                client.RasterI = 2;
                client.RasterLoad(raster);
                Assert.True(Ports.WaitFor(() => board.Raster.Count == 4));
                Assert.Equal(new[] { 0L, 1L, (1L << 32) + 1, 1L << 32 }, board.Raster.Select(r => r.Key));
                Assert.Equal(new[] { 0f, 5f, 1f, 0f, 90f, -1.25f }, board.Raster[3].Value);
                Assert.Equal(2, board.Value("RASTER.K"));

                var packets = new List<Trg0314DataMessage>();
                client.OnPacketReceived += packets.Add;
                client.CtpMode = 2;
                client.CtpPrr = 100;
                client.CtpStart();
                Assert.True(Ports.WaitFor(() => packets.Count >= 5));
                client.CtpStop();
                // In mode 2 the packets follow the loaded order: 0 and 10.5 on path 0, then 10.5
                // and 0 on path 1, and the fifth packet repeats x = 0 on path 1.
                Assert.Equal(new[] { 0f, 10.5f, 10.5f, 0f, 0f }, packets.Take(5).Select(p => p.Ctp_x));
                Assert.Equal(new[] { 0, 0, 1, 1, 1 }, packets.Take(5).Select(p => p.Path));
            }
            Assert.Empty(errors);
        }
    }
}
