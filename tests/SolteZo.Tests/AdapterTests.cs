using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SolteZo.Model;
using Xunit;

namespace SolteZo.Tests
{
    public class AdapterTests
    {
        public AdapterTests()
        {
            TestEnv.Init();
        }

        [Fact]
        public void UartDescriptionRoundTrips()
        {
            Assert.Equal("COM9:115200:NONE:8:1:NONE", new UartAdapter("COM9:115200:NONE:8:1:NONE").ToString());
        }

        [Theory]
        [InlineData("COM9:115200:None:8:1:NONE")]
        [InlineData("COM9:115200:NONE:8:3:NONE")]
        public void UartRefusesBadSettings(string desc)
        {
            Assert.ThrowsAny<Exception>(() => new UartAdapter(desc));
        }

        [Fact]
        public void UartOpenOnMissingPortReturnsFalse()
        {
            var uart = new UartAdapter("COM251:9600:EVEN:7:2:SOFT");
            Assert.False(uart.Open());
            Assert.False(uart.IsOpened());
        }

        /// <summary>
        /// Nodes are read from Laser.config in the current directory (the path is built with a
        /// backslash, which MONO_IOMAP=all maps), and added nodes are saved to that same file.
        /// </summary>
        [Fact]
        public void ConfigReadsNodesAndSavesAddedOnes()
        {
            Assert.Equal("1000", AppCfgService.GetSecondNode(AppCfgService.GetNode("TimeList"), "UartCommandMaxPeriod").GetAttribute("Value"));
            Assert.True(AppCfgService.HasNode("Comms"));
            Assert.False(AppCfgService.HasNode("Nothing"));

            AppCfgService.AddNode("Language").SetAttribute("Value", "English");
            AppCfgService.SaveCfg();
            AppCfgService.AddNode(AppCfgService.GetNode("Comms"), "Uart").SetAttribute("Description", "115200:NONE:8:1:NONE");
            AppCfgService.SaveCfg();
            Assert.Equal("English", AppCfgService.GetNode("Language").GetAttribute("Value"));
            Assert.Equal("115200:NONE:8:1:NONE", AppCfgService.GetSecondNode(AppCfgService.GetNode("Comms"), "Uart").GetAttribute("Description"));
            Assert.Contains("<Uart Description=", File.ReadAllText(Path.Combine(TestEnv.Dir, "Laser.config")));

            var comms = AppCfgService.GetNode("Comms");
            Assert.False(AppCfgService.HasChildNode(comms, "TCPClient"));
            AppCfgService.AddNode(comms, "TCPClient").SetAttribute("Description", "TCP Client:127.0.0.1:6003");
            AppCfgService.SaveCfg();
            Assert.True(AppCfgService.HasChildNode(AppCfgService.GetNode("Comms"), "TCPClient"));
        }

        /// <summary>
        /// A send that throws (here on a closed socket) still releases the write lock, so a
        /// later send from another thread runs. Nothing goes out on the network.
        /// </summary>
        [Fact]
        public void UdpSendThatThrowsReleasesWriteLock()
        {
            var udp = (UdpAdapter)CommFactory.Create("UDP Server:" + TestEnv.FreePort());
            TestEnv.KeepAlive.Add(udp);
            var closed = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            closed.Close();
            var target = new IPEndPoint(IPAddress.Loopback, TestEnv.FreePort());
            lock (UdpAdapter.Dic_IPAndSocket)
                UdpAdapter.Dic_IPAndSocket[closed] = new Dictionary<IPEndPoint, DateTime> { { target, DateTime.Now } };
            try
            {
                udp.AddrWantToSend = target;
                Assert.ThrowsAny<Exception>(() => udp.WriteData("RSN\r\n"));
                var second = new Thread(() => Assert.ThrowsAny<Exception>(() => udp.WriteData("RSN\r\n")));
                second.IsBackground = true;
                second.Start();
                Assert.True(second.Join(3000), "the write lock was never released");
            }
            finally
            {
                lock (UdpAdapter.Dic_IPAndSocket)
                    UdpAdapter.Dic_IPAndSocket.Remove(closed);
            }
        }

        /// <summary>
        /// Each prefix gives its adapter. None is opened: the UDP server adapter only binds its
        /// sockets here. (The unknown-prefix case is left out: its message comes from
        /// LanguageService.GetString, which cannot run under Mono.)
        /// </summary>
        [Fact]
        public void FactoryPicksAdapterByPrefix()
        {
            Assert.IsType<UartAdapter>(CommFactory.Create("COM9:115200:NONE:8:1:NONE"));
            var client = Assert.IsType<TcpAdapter>(CommFactory.Create("TCP Client:127.0.0.1:6003"));
            Assert.Equal(NetType.TCPClient, client.Type);
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 6003), client.DestFullAddr);
            var server = Assert.IsType<TcpAdapter>(CommFactory.Create("TCP Server:" + TestEnv.FreePort()));
            Assert.Equal(NetType.TCPServer, server.Type);
            var udp = Assert.IsType<UdpAdapter>(CommFactory.Create("UDP Server:" + TestEnv.FreePort()));
            Assert.False(udp.IsOpened());
            TestEnv.KeepAlive.Add(server);
            TestEnv.KeepAlive.Add(udp);
        }
    }
}
