/*
 * Tests the TRG0314 message layer. Command objects build ASCII command strings and bytes, and
 * out-of-range parameters are dropped, so the command goes out without one. Answer lines are split
 * into status, module, separator, command and parameter. A data message survives a round trip
 * through its 40-byte packet. The hex and text converters, the tackt/seconds converter and the
 * byte CircularQueue get their own checks.
 */
using System;
using System.Text;
using Trg0314;
using Trg0314.Converters;
using Trg0314.Enumerations;
using Trg0314.Module.Comm.Parameter;
using Trg0314.Module.Ctp.Command;
using Trg0314.Module.Ctp.Parameter;
using Trg0314.Module.Qei.Parameter;
using Xunit;

namespace Robotics.Tests
{
    public class Trg0314MessageTests
    {
        [Fact]
        public void CommandsGiveTheirStrings()
        {
            var prr = new Trg0314CtpPrr(50u);
            Assert.Equal("CTP.PRR 50\r\n", prr.GetWholeCommand_str(true));
            // The complex command is module, separator and command, with no parameter.
            Assert.Equal("CTP.PRR", prr.GetComplexCommand_str());
            Assert.Equal(Encoding.ASCII.GetBytes("CTP.PRR 50\r\n"), prr.GetWholeCommand_bytes());
            // START joins with ':' where PRR uses '.'.
            Assert.Equal("CTP:START", new Trg0314CtpStart().GetWholeCommand_str(false));
            Assert.Equal("COMM.IP1", new Trg0314CommIp1().GetWholeCommand_str(false));
        }

        [Fact]
        public void InvalidParametersAreNotStored()
        {
            // 255 is stored for IP1 and 256 is not.
            Assert.Equal(255, Convert.ToInt32(new Trg0314CommIp1(255).Parameter));
            Assert.Null(new Trg0314CommIp1(256).Parameter);
            Assert.Null(new Trg0314CtpDelay(60001).Parameter);
            Assert.Equal("CTP.DELAY", new Trg0314CtpDelay(60001).GetWholeCommand_str(false)); // sent as a read
            // Zero is rejected both for skip points and for the data port.
            Assert.Null(new Trg0314QeiSkipPoints(0).Parameter);
            Assert.Null(new Trg0314CommDataPort(0).Parameter);
        }

        [Fact]
        public void AnswersParseOkErrorAndFsdLines()
        {
            var ok = new Trg0314CommandMessage("OK CTP.PRR 50\r\n");
            Assert.True(ok.IsStatusOk);
            // Assert.Same shows that parsing returns shared instances, so reference comparison
            // works for module, separator and command.
            Assert.Same(Trg0314Module.CTP, ok.Module);
            Assert.Same(Trg0314Separator.DOT, ok.Separator);
            Assert.Same(Trg0314Command.PRR, ok.Command);
            Assert.Equal("50", ok.Parameter);
            // Message_no_EOM is the answer without its trailing "\r\n".
            Assert.Equal("OK CTP.PRR 50", ok.Message_no_EOM);
            // An answer without a parameter gives null, not an empty string.
            Assert.Null(new Trg0314CommandMessage("OK CTP:START\r\n").Parameter);

            var error = new Trg0314CommandMessage("ERROR CTP:START\r\n");
            Assert.False(error.IsStatusOk);
            Assert.False(error.IsFsdAnswer);
            Assert.Equal("CTP:START", error.ComplexCommand);
            Assert.Null(error.Parameter);

            // An FSD answer has no OK or ERROR status. Its parameter is a space-separated list of
            // hex bytes.
            var fsd = new Trg0314CommandMessage("FSD.ANSWER 56 45 52 53\r\n");
            Assert.True(fsd.IsFsdAnswer);
            Assert.Equal("FSD.ANSWER", fsd.ComplexCommand);
            // The spaces are removed before HexStringToByteArray decodes the pairs.
            Assert.Equal(Encoding.ASCII.GetBytes("VERS"), StringByteConverter.HexStringToByteArray(fsd.Parameter.Replace(" ", "")));
        }

        [Fact]
        public void DataMessageAndConvertersRoundTrip()
        {
            var message = new Trg0314DataMessage(1, 3, 10, 123456789012, 1.5f, -2f, 3f, 4f, 5f, 6.25f);
            var copy = new Trg0314DataMessage(message.GetPacketAsBytes());
            // The packet is always 40 bytes for these values.
            Assert.Equal(40, message.GetPacketAsBytes().Length);
            Assert.Equal(message.ToFullData(), copy.ToFullData());
            // The packet id exceeds 32 bits and still comes back intact as a ulong.
            Assert.Equal(123456789012ul, copy.Ctp_packet_id);
            Assert.Equal(3, copy.Path);
            // Delta_mus is compared to three decimal places only.
            Assert.Equal(5.76f, copy.Delta_mus, 3);
            Assert.Equal(6.25f, copy.Ctp_c);

            // Bytes print as uppercase hex pairs separated by single spaces.
            Assert.Equal("48 45 0A", StringByteConverter.ByteArrayToHexString(new byte[] { 0x48, 0x45, 0x0A }));
            Assert.Equal(new byte[] { 0x48, 0x45, 0x0A }, StringByteConverter.HexStringToByteArray("48450A"));
            // The parser accepts hex with or without the spaces.
            Assert.Equal(new byte[] { 0x48, 0x45, 0x0A }, StringByteConverter.HexStringToByteArray("48 45 0A"));
            Assert.Equal("HELO", ByteToStringConverters.GetString(ByteToStringConverters.GetBytes("HELO")));
        }

        [Fact]
        public void TacktConverterChecksItsInput()
        {
            // At 1000 Hz, 500 tackts are 0.5 s and 0.25 s is 250 tackts.
            var converter = new TacktToSecondsConverter { Frequency_Hz = 1000 };
            Assert.Equal(0.5, converter.GetSeconds(500));
            Assert.Equal(250u, converter.GetTacktsFromSeconds(0.25));
            // Negative seconds throw ArgumentException, and so does setting a zero frequency.
            Assert.Throws<ArgumentException>(() => converter.GetTacktsFromSeconds(-1));
            Assert.Throws<ArgumentException>(() => converter.Frequency_Hz = 0);
        }

        [Fact]
        public void CircularQueueWrapsAndRefusesWhenFull()
        {
            var queue = new CircularQueue<byte>(8, 1);
            queue.Enqueue(new byte[] { 1, 2, 3, 4, 5, 6 });
            // Six items go in and four come out, leaving 5 and 6.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, queue.Dequeue(4));
            queue.Enqueue(new byte[] { 7, 8, 9, 10, 11 }); // across the end of the buffer
            // 2 + 5 = 7 items, so the queue is now full.
            Assert.True(queue.IsFull());
            Assert.False(queue.CanEnqueue(new byte[] { 12 }));
            // Overfilling throws StackOverflowException rather than returning a failure.
            Assert.Throws<StackOverflowException>(() => queue.Enqueue(new byte[] { 12 }));
            // Asking for more items than are held returns null and removes nothing, as the next
            // Dequeue of all 7 shows.
            Assert.Null(queue.Dequeue(8));
            Assert.Equal(new byte[] { 5, 6, 7, 8, 9, 10, 11 }, queue.Dequeue(7));
            Assert.True(queue.IsEmpty());

            Assert.Throws<StackOverflowException>(() => new CircularQueue<byte>(8, 1).Enqueue(new byte[8]));
            queue = new CircularQueue<byte>(8, 1);
            queue.Enqueue(new byte[7]);
            Assert.True(queue.IsFull());
        }
    }
}
