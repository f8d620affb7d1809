/*
 * Tests the TRG0314 emulator in two forms: as a separate process reached over TCP and UDP, and as
 * an in-process TRG0314Emulator object. The process test sends ASCII command lines and reads one
 * answer line for each. It also reads fixed 40-byte data packets and feeds LANDALIA positions over
 * UDP to check the follow and repeat modes. The in-process test checks that OnEmulatorStopped
 * fires exactly once for either way of stopping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Trg0314;
using Xunit;

namespace Robotics.Tests
{
    public class Trg0314EmulatorTests
    {
        private static Trg0314DataMessage ReadPacket(NetworkStream stream)
        {
            var packet = new byte[40];
            // Read can return fewer bytes than asked for, so it is repeated until all 40 bytes are
            // in.
            for (int read = 0; read < packet.Length; )
                read += stream.Read(packet, read, packet.Length - read);
            return new Trg0314DataMessage(packet);
        }

        [Fact]
        public void EmulatorServerAnswersStreamsFollowsLandaliaAndStops()
        {
            int commandPort = Ports.Free(), dataPort = Ports.Free(), landaliaPort = Ports.Free();
            // The executable is run with mono and given the address, then the command, data and
            // LANDALIA ports, in that order.
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" 127.0.0.1 {1} {2} {3}",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Trg0314Emulator.exe"), commandPort, dataPort, landaliaPort))
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var emulator = Process.Start(start))
            {
                try
                {
                    // The first output line must mention running before any socket connects.
                    Assert.Contains("running", emulator.StandardOutput.ReadLine());
                    var data = new TcpClient("127.0.0.1", dataPort).GetStream();
                    var command = new TcpClient("127.0.0.1", commandPort).GetStream();
                    // Five-second read timeouts make a missing answer or packet fail the test
                    // instead of hanging it.
                    command.ReadTimeout = data.ReadTimeout = 5000;
                    var answers = new StreamReader(command, Encoding.ASCII);
                    Func<string, string> send = line =>
                    {
                        var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
                        command.Write(bytes, 0, bytes.Length);
                        return answers.ReadLine();
                    };

                    Assert.Equal("OK CTP.PRR 100", send("CTP.PRR 100"));
                    // Without a value, the command answers with the value already set, 100.
                    Assert.Equal("OK CTP.PRR 100", send("CTP.PRR"));
                    Assert.Equal("OK CTP.WAIT_FOR_LANDALIA 0", send("CTP.WAIT_FOR_LANDALIA 0"));
                    send("CTP.MODE 0");
                    send("CTP.PACKET_ID_START 7");
                    send("CTP.PACKET_ID_INCR 3");
                    Assert.Equal("OK CTP:START", send("CTP:START"));
                    Assert.Equal(new ulong[] { 7, 10, 13 }, Enumerable.Range(0, 3).Select(i => ReadPacket(data).Ctp_packet_id));
                    send("CTP:STOP");

                    send("CTP.MODE 1");
                    send("CTP:START");
                    using (var landalia = new UdpClient())
                        foreach (var x in new[] { 11.5f, 12.5f, 13.5f })
                        {
                            // Positions 11.5, 12.5 and 13.5 are sent with row 4 in the upper 32
                            // bits of the ID.
                            var xml = Encoding.ASCII.GetBytes(new CoordPlus { X = x, Y = 2, Z = 3, ID = 4L << 32 }.ToLandaliaFormat());
                            landalia.Send(xml, xml.Length, "127.0.0.1", landaliaPort);
                        }
                    var followed = new List<Trg0314DataMessage>();
                    // Packets are read until one carries x = 13.5; since earlier packets can
                    // repeat a position or carry x = 0, only the distinct positive values are
                    // compared.
                    while (followed.Count == 0 || followed.Last().Ctp_x != 13.5f)
                        followed.Add(ReadPacket(data));
                    Assert.Equal(new[] { 11.5f, 12.5f, 13.5f }, followed.Select(p => p.Ctp_x).Where(x => x > 0).Distinct());
                    // Path follows the upper half of the ID, so 4L << 32 gives path 4.
                    Assert.Equal(4, followed.Last().Path);
                    send("CTP:STOP");

                    send("CTP.MODE 4"); // repeat: each LANDALIA position goes out as it comes
                    send("CTP:START");
                    using (var landalia = new UdpClient())
                    {
                        var xml = Encoding.ASCII.GetBytes(new CoordPlus { X = 21.5f, ID = 5L << 32 }.ToLandaliaFormat());
                        landalia.Send(xml, xml.Length, "127.0.0.1", landaliaPort);
                    }
                    Assert.Equal(21.5f, ReadPacket(data).Ctp_x);
                    Assert.Equal("OK CTP:STOP", send("CTP:STOP"));

                    Assert.Equal("TRG0314Emulator: unknown command FOO.BAR", send("FOO.BAR"));
                    // Two commands in one write give two answers in order: the first is returned
                    // here, and the second is read on the next line.
                    Assert.Equal("OK CTP.PRR 100", send("CTP.PRR 100\r\nFOO.BAR"));
                    Assert.Equal("TRG0314Emulator: unknown command FOO.BAR", answers.ReadLine());
                }
                finally
                {
                    // The test relies on closing standard input to end the emulator, and it must
                    // exit within 10 seconds.
                    emulator.StandardInput.Close();
                    Assert.True(emulator.WaitForExit(10000));
                }
            }
        }

        [Fact]
        public void StreamingEmulatorStopsOnceWhenStoppedOrWhenItsClientGoes()
        {
            // Both ways of stopping run in turn, each with a fresh emulator on new ports.
            foreach (var clientGoes in new[] { false, true })
            {
                int commandPort = Ports.Free(), dataPort = Ports.Free(), stops = 0;
                var emulator = new TRG0314Emulator("127.0.0.1", commandPort, dataPort, Ports.Free());
                emulator.Start();
                emulator.OnEmulatorStopped += () => stops++;
                var data = new TcpClient("127.0.0.1", dataPort).GetStream();
                var command = new TcpClient("127.0.0.1", commandPort).GetStream();
                data.ReadTimeout = 5000;
                // Three commands go in a single write: a rate of 1000, no wait for LANDALIA, and
                // start.
                var start = Encoding.ASCII.GetBytes("CTP.PRR 1000\r\nCTP.WAIT_FOR_LANDALIA 0\r\nCTP:START\r\n");
                command.Write(start, 0, start.Length);
                // Reading one packet confirms the emulator is streaming before it is stopped.
                ReadPacket(data);

                if (clientGoes)
                    data.Close();
                else
                    emulator.Stop();
                Assert.True(Ports.WaitFor(() => stops == 1));
                // The extra half second lets a second stop event show up, which would make the
                // count 2.
                System.Threading.Thread.Sleep(500);
                Assert.Equal(1, stops);
            }
        }
    }
}
