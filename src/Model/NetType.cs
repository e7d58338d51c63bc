using System.Net.Sockets;
using log4net;
using log4net.Config;
using log4net.Appender;
namespace SolteZo.Model
{
    public enum NetType
    {
        /// <summary>
        /// UdpAdapter builds sockets only for UDPServer.
        /// </summary>
        TCPServer, TCPClient, UDPServer, UDPClient
    }
}
