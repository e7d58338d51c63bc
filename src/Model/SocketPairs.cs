/*
 * Three small holder types that pair a socket or an IP address with a MAC string, or a socket with
 * an integer index. Each one only stores its constructor arguments. IPandMac keeps its MAC
 * private, so only its Ip can be read from outside.
 */
using log4net;
using System.Net;
using System.Net.Sockets;

namespace SolteZo.Model
{
    #region 套接字对象
    /// <summary>
    /// 存储套接字和MAC地址的类
    /// </summary>
    class SockandMac
    {
        public Socket Soc;
        public string Mac;

        public SockandMac(Socket soc, string mac)
        {
            Soc = soc;
            Mac = mac;
        }
    }
    /// <summary>
    /// 存储IP地址和MAC地址的类
    /// </summary>
    class IPandMac
    {
        public IPAddress Ip;
        string Mac;
        public IPandMac(IPAddress ip, string mac)
        {
            Ip = ip;
            Mac = mac;
        }
    }
    /// <summary>
    /// 存储UDP远程机器socket和索引的类
    /// </summary>
    class SocketIndex
    {
        public Socket soc;
        public int socIndex;
        public SocketIndex(Socket s, int index)
        {
            soc = s;
            socIndex = index;
        }
    }
    #endregion
}
