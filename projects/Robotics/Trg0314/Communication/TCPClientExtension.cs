/*
 * Finds the row in the OS's current TCP connection table whose local and remote endpoints both
 * match the client's socket, and returns that row's state.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Trg0314.Communication
{
    public static class TCPClientExtension
    {
        public static TcpState GetState(this TcpClient tcpClient)
        {
            var connection = IPGlobalProperties.GetIPGlobalProperties()
                .GetActiveTcpConnections()
                .FirstOrDefault(x => x.LocalEndPoint.Equals(tcpClient?.Client?.LocalEndPoint) && x.RemoteEndPoint.Equals(tcpClient?.Client?.RemoteEndPoint));
            // If no row matches, including when the client is null, the result is Unknown.
            return connection != null ? connection.State : TcpState.Unknown;
        }
    }
}
