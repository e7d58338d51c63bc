using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SolteZo.Model;
using Xunit;

namespace SolteZo.Tests
{
    public class TcpTests
    {
        public TcpTests()
        {
            TestEnv.Init();
        }

        static byte[] ReadExactly(Stream s, int n)
        {
            var buf = new byte[n];
            for (int got = 0; got < n; )
            {
                int r = s.Read(buf, got, n - got);
                Assert.True(r > 0, "peer stream ended");
                got += r;
            }
            return buf;
        }

        /// <summary>
        /// The whole TCP path as InitialTCPClientComm joins it: adapter -> manager stream ->
        /// TCPProtocol -> ProtocolGetEvent, plus the two control texts. The adapter and the peer
        /// are left open on purpose (see TestEnv.KeepAlive).
        /// </summary>
        [Fact]
        public void ClientAdapterCarriesCommandAndReplyThroughManager()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Discovery fills this map; the adapter sends the entry for its local address first.
            UdpAdapter.Dic_IpAndMac[IPAddress.Loopback] = "00-11-22-33-44-55";

            // Its parsing thread never ends; it is a background thread, so it keeps no process
            // alive.
            var pm = new ProtocolManager(ProtocolStyle.TCPPro);
            bool? parserInBackground = null;
            pm.mProtocol.ProtocolGetEvent += i => parserInBackground = Thread.CurrentThread.IsBackground;
            var comm = (TcpAdapter)CommFactory.Create("TCP Client:127.0.0.1:" + port);
            var errors = new BlockingCollection<string>();
            comm.CommAdapterError += (sender, err) => errors.Add(err);
            pm.SetAdapter(comm);
            var replies = new BlockingCollection<ProtocolItem>();
            pm.mProtocol.ProtocolGetEvent += replies.Add;

            Assert.True(comm.Open());
            var peer = listener.AcceptTcpClient();
            TestEnv.KeepAlive.Add(pm);
            TestEnv.KeepAlive.Add(comm);
            TestEnv.KeepAlive.Add(peer);
            TestEnv.KeepAlive.Add(listener);
            var net = peer.GetStream();
            net.ReadTimeout = 5000;
            Assert.Equal("00-11-22-33-44-55\r\n", Encoding.ASCII.GetString(ReadExactly(net, 19)));

            var proto = (TCPProtocol)pm.mProtocol;
            proto.PackData("RPW\r\n");
            comm.WriteData(proto.PackedData.ToArray(), 0, proto.PackedData.Count);

            var head = ReadExactly(net, 6);
            Assert.Equal(new byte[] { 0xEB, 0x90 }, head.Take(2));
            var body = ReadExactly(net, (int)BitConverter.ToUInt32(head, 2));
            Assert.Equal(TestEnv.Crc(body), BitConverter.ToUInt16(ReadExactly(net, 2), 0));
            Assert.Equal("RPW\r\n", Encoding.UTF8.GetString(body, 2, body.Length - 2));
            ushort seq = BitConverter.ToUInt16(body, 0);

            var reply = TestEnv.Frame(seq, "RPW 50.0\r\n");
            net.Write(reply, 0, reply.Length);
            var item = TestEnv.Next(replies);
            Assert.Equal("RPW", item.para);
            Assert.Equal("RPW 50.0", item.value);
            Assert.True(parserInBackground);

            foreach (var text in new[] { "Forced to Disconnect", "Laser Out" })
            {
                var bytes = Encoding.ASCII.GetBytes(text);
                net.Write(bytes, 0, bytes.Length);
                Assert.Equal(text, TestEnv.Next(errors));
            }
            Assert.Empty(replies);
        }

        /// <summary>
        /// Framing rules of TCPProtocol.Deserialize: resync after garbage, a bad CRC dropped,
        /// impossible lengths (below 2, above the buffer size) rejected; each time the next good
        /// frame is still found.
        /// </summary>
        [Fact]
        public void DeserializeSkipsGarbageBadCrcAndImpossibleLength()
        {
            var p = new TCPProtocol();
            var s = new BlockingCircularStream(ProtocolManager.DefaultCircularBufferSize);
            var items = TestEnv.Parse(p, s);
            p.PackData("RTM\r\n");
            ushort seq = BitConverter.ToUInt16(p.PackedData.ToArray(), 6);
            p.PackData("RHM\r\n");
            ushort seq2 = BitConverter.ToUInt16(p.PackedData.ToArray(), 6);

            TestEnv.Write(s, new byte[] { 0x00, 0xEB, 0x12, 0x90, 0xEB });
            TestEnv.Write(s, TestEnv.Frame(seq, "25.5\r\n"));
            var item = TestEnv.Next(items);
            Assert.Equal("RTM", item.para);
            Assert.Equal("25.5", item.value);

            var bad = TestEnv.Frame(seq2, "99\r\n");
            bad[bad.Length - 1] ^= 0xFF;
            TestEnv.Write(s, bad);
            TestEnv.Write(s, new byte[] { 0xEB, 0x90 }.Concat(BitConverter.GetBytes(ProtocolManager.DefaultCircularBufferSize + 1)).ToArray());
            // Were length 1 accepted, the parser would eat the next frame's header as body and CRC.
            TestEnv.Write(s, new byte[] { 0xEB, 0x90, 1, 0, 0, 0 });
            TestEnv.Write(s, TestEnv.Frame(seq2, "40\r\n"));
            item = TestEnv.Next(items);
            Assert.Equal("RHM", item.para);
            Assert.Equal("40", item.value);
            Thread.Sleep(100);
            Assert.Empty(items);
        }

        /// <summary>
        /// In update-code mode (a waveform download) every payload byte of a reply is given as
        /// two hex digits, so the bytes 0A 01 11 stay apart.
        /// </summary>
        [Fact]
        public void UpdateModeReplyGivesTwoHexDigitsPerByte()
        {
            try
            {
                SerialProtocol.IsUpdateCode = true;
                var p = new TCPProtocol();
                var s = new BlockingCircularStream(ProtocolManager.DefaultCircularBufferSize);
                var items = TestEnv.Parse(p, s);
                p.PackData("Multi", new byte[] { 0x01 }.ToList());
                ushort seq = BitConverter.ToUInt16(p.PackedData.ToArray(), 6);
                TestEnv.Write(s, TestEnv.Frame(seq, "\n\u0001\u0011"));
                var item = TestEnv.Next(items);
                Assert.Equal("Multi", item.para);
                Assert.Equal("0A0111", item.value);
            }
            finally
            {
                SerialProtocol.IsUpdateCode = false;
            }
        }

        /// <summary>
        /// The CRC field of a packed frame is CRC-16/MODBUS over sequence and payload. With the
        /// sequence bytes "12" and the payload "3456789" the body is "123456789", whose CRC is
        /// 0x4B37.
        /// </summary>
        [Fact]
        public void PackedFrameCarriesModbusCrc()
        {
            var p = new TCPProtocol();
            TCPProtocol.TCPSeq = 0x3231;
            p.PackData("3456789");
            var expected = new byte[] { 0xEB, 0x90, 9, 0, 0, 0 }
                .Concat(Encoding.ASCII.GetBytes("123456789")).Concat(new byte[] { 0x37, 0x4B });
            Assert.Equal(expected, p.PackedData);
            Assert.Equal(0x4B37, TestEnv.Crc(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
