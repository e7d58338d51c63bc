using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SolteZo.Model;
using Xunit;

// The tests share static state of src (SerialProtocol's mode flags, TCPProtocol.TCPSeq,
// UdpAdapter.Dic_IpAndMac, the current directory read by AppCfgService), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolteZo.Tests
{
    /// <summary>
    /// Shared setup and small helpers. Init writes the test's own Laser.config into run/ beside
    /// the test assembly and makes that the current directory before AppCfgService first
    /// computes its path. The file carries comments, as a hand-edited one does.
    /// </summary>
    internal static class TestEnv
    {
        public static readonly string Dir;

        /// <summary>
        /// Sockets, adapters and managers that must stay open until the process ends: closing a
        /// connected client adapter (or its peer) would make TcpAdapter's receive loop call
        /// LanguageService.GetString, which cannot load under Mono.
        /// </summary>
        public static readonly List<object> KeepAlive = new List<object>();

        static TestEnv()
        {
            Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "run");
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "Laser.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                "<Laser>\n" +
                "  <!-- times in ms -->\n" +
                "  <TimeList>\n" +
                "    <!-- serial -->\n" +
                "    <UartCommandReflectCount Value=\"3\" />\n" +
                "    <UartCommandMaxPeriod Value=\"1000\" />\n" +
                "    <TCPIPEachCommandPeriod Value=\"10\" />\n" +
                "    <TCPIPCommandMaxPeriod Value=\"1000\" />\n" +
                "  </TimeList>\n" +
                "  <Comms>\n" +
                "    <BoardCast Description=\"" + FreePort() + "\" />\n" +
                "    <ServerUDP Description=\"127.0.0.1:" + FreePort() + "\" />\n" +
                "  </Comms>\n" +
                "</Laser>\n");
            Environment.CurrentDirectory = Dir;
        }

        public static void Init()
        {
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Runs p.Deserialize in a loop on a background thread, as ProtocolManager does, and
        /// collects a copy of every item reported (SerialProtocol reuses one item object).
        /// </summary>
        public static BlockingCollection<ProtocolItem> Parse(ProtocolBase p, BlockingCircularStream s)
        {
            var items = new BlockingCollection<ProtocolItem>();
            p.ProtocolGetEvent += i => items.Add(new ProtocolItem(i.para, i.value) { paras = i.paras == null ? null : i.paras.ToList() });
            var th = new Thread(() => { while (true) p.Deserialize(s); });
            th.IsBackground = true;
            th.Start();
            return items;
        }

        public static T Next<T>(BlockingCollection<T> items)
        {
            T item;
            Assert.True(items.TryTake(out item, 3000), "nothing reported within 3 s");
            return item;
        }

        public static void Write(BlockingCircularStream s, byte[] bytes)
        {
            s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// CRC-16/MODBUS written out here independently of src: init 0xFFFF, reflected poly 0xA001.
        /// </summary>
        public static ushort Crc(byte[] body)
        {
            int crc = 0xFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return (ushort)crc;
        }

        /// <summary>
        /// A TCP frame as the laser sends it: EB 90, UInt32 body length, body (UInt16 sequence and
        /// payload), UInt16 CRC of the body, all little-endian.
        /// </summary>
        public static byte[] Frame(ushort seq, string payload)
        {
            var body = BitConverter.GetBytes(seq).Concat(Encoding.UTF8.GetBytes(payload)).ToArray();
            return new byte[] { 0xEB, 0x90 }.Concat(BitConverter.GetBytes((uint)body.Length))
                .Concat(body).Concat(BitConverter.GetBytes(Crc(body))).ToArray();
        }
    }
}
