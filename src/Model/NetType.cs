/*
 * Names the four network roles: TCP or UDP, each as server or client.
 */
using System.Net.Sockets;
using log4net;
using log4net.Config;
using log4net.Appender;
namespace SolteZo.Model
{
    public enum NetType
    {
        TCPServer, TCPClient, UDPServer, UDPClient
    }
}
