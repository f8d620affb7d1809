using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using PortClientLibrary.Ports;

namespace PortClientLibrary
{
    /// <summary>
    /// Control connection of a device: one text line per command over TCP, "MNEMONIC?" reads and
    /// "MNEMONIC value" writes; the device answers "OK[ value]" or "ERROR reason".
    /// </summary>
    public class PortCommander : IDisposable
    {
        private readonly TcpClient _client;
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;

        public PortCommander(string ip, int port)
        {
            // ReadLine throws an IOException if no answer arrives within 5000 ms.
            _client = new TcpClient(ip, port) { ReceiveTimeout = 5000 };
            _reader = new StreamReader(_client.GetStream(), Encoding.ASCII);
            _writer = new StreamWriter(_client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
        }

        public bool Connected => _client.Connected;

        /// <summary>
        /// Sends the command and sets its <c>IsExecuted</c> and, for a read, its <c>Value</c> from the answer
        /// </summary>
        public void PerformCommand(Command command)
        {
            string answer;
            // The lock keeps each request paired with its own reply when several threads share the
            // connection.
            lock (_client)
            {
                _writer.WriteLine(command.IsWrite ? command.Mnemonic + " " + command.Value : command.Mnemonic + "?");
                // Null means the peer closed the stream, which is treated as a failed command.
                answer = _reader.ReadLine() ?? "ERROR connection closed";
            }
            // "OKAY" does not count as success, because only "OK" or "OK " followed by a value
            // does.
            command.IsExecuted = answer == "OK" || answer.StartsWith("OK ");
            if (command.IsExecuted && !command.IsWrite)
                command.Value = answer.Substring(2).Trim();
        }

        public void Dispose()
        {
            _client.Close();
        }
    }
}
