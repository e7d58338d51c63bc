using System;
using System.Text;
using System.Threading;
using SolteZo.Model;
using Xunit;

namespace SolteZo.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// A serial reply runs to the CR LF pair (a lone CR or LF is part of the text) and is
        /// matched to the command packed last.
        /// </summary>
        [Fact]
        public void SerialTextReplyEndsAtCrLfAndAnswersLastCommand()
        {
            var p = new SerialProtocol();
            var s = new BlockingCircularStream(256);
            var items = TestEnv.Parse(p, s);
            p.PackData("RPW\r\n");
            p.PackData("RTM\r\n");
            TestEnv.Write(s, Encoding.ASCII.GetBytes(" 1\r2\n3 \r\n"));
            var item = TestEnv.Next(items);
            Assert.Equal("RTM", item.para);
            Assert.Equal("1\r2\n3", item.value);
            p.PackData("RHM\r\n");
            TestEnv.Write(s, Encoding.ASCII.GetBytes("45\r\n"));
            item = TestEnv.Next(items);
            Assert.Equal("RHM", item.para);
            Assert.Equal("45", item.value);
        }

        /// <summary>
        /// Read-code mode hands over the bytes between AA 55 and 55 AA; update-code mode reports
        /// every byte on its own as hex. Both are static flags of SerialProtocol.
        /// </summary>
        [Fact]
        public void SerialReadCodeAndUpdateCodeModes()
        {
            try
            {
                SerialProtocol.IsReadCode = true;
                var p = new SerialProtocol();
                var s = new BlockingCircularStream(256);
                var items = TestEnv.Parse(p, s);
                p.PackData("RDWAVE 1\r\n");
                TestEnv.Write(s, new byte[] { 0x01, 0xAA, 0x55, 0x10, 0x55, 0x20, 0x55, 0xAA });
                var item = TestEnv.Next(items);
                Assert.Equal("RDWAVE 1", item.para);
                Assert.Equal(new byte[] { 0x10, 0x55, 0x20 }, item.paras);
                Assert.Equal("", item.value);
                SerialProtocol.IsReadCode = false;

                SerialProtocol.IsUpdateCode = true;
                p = new SerialProtocol();
                s = new BlockingCircularStream(256);
                items = TestEnv.Parse(p, s);
                p.PackData("Single");
                TestEnv.Write(s, new byte[] { 0x0A, 0xFF });
                Assert.Equal("A", TestEnv.Next(items).value);
                item = TestEnv.Next(items);
                Assert.Equal("Single", item.para);
                Assert.Equal("FF", item.value);
            }
            finally
            {
                SerialProtocol.IsReadCode = false;
                SerialProtocol.IsUpdateCode = false;
            }
        }

        /// <summary>
        /// A UDP reply is the text up to CR LF, paired with the command packed last.
        /// </summary>
        [Fact]
        public void UdpReplyPairsWithLastPackedCommand()
        {
            var p = new UDPProtocol();
            var s = new BlockingCircularStream(256);
            var items = TestEnv.Parse(p, s);
            p.PackData("RSN\r\n", null);
            p.PackData("SOLDERIOFiberLasers\r\n", null);
            TestEnv.Write(s, Encoding.ASCII.GetBytes("Connected SN0001\r\n"));
            var item = TestEnv.Next(items);
            Assert.Equal("SOLDERIOFiberLasers", item.para);
            Assert.Equal("Connected SN0001", item.value);
        }

        [Fact]
        public void StreamReadBlocksUntilAllBytesAreWritten()
        {
            var s = new BlockingCircularStream(16);
            var buf = new byte[3];
            var reader = new Thread(() => s.Read(buf, 0, 3));
            reader.IsBackground = true;
            reader.Start();
            Assert.False(reader.Join(200));
            TestEnv.Write(s, new byte[] { 1 });
            Assert.False(reader.Join(200));
            TestEnv.Write(s, new byte[] { 2, 3 });
            Assert.True(reader.Join(3000));
            Assert.Equal(new byte[] { 1, 2, 3 }, buf);
        }

        /// <summary>
        /// 1000 bytes through a ring of 7: the writer waits while it is full, the reader drains it,
        /// and the order survives the wrap-around.
        /// </summary>
        [Fact]
        public void StreamWrapsAroundItsCapacity()
        {
            var s = new BlockingCircularStream(7);
            var data = new byte[1000];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i * 7 + i / 256);
            var writer = new Thread(() =>
            {
                for (int i = 0; i < data.Length; i += 5)
                    s.Write(data, i, 5);
            });
            writer.IsBackground = true;
            writer.Start();
            var got = new byte[data.Length];
            var reader = new Thread(() => s.Read(got, 0, got.Length));
            reader.IsBackground = true;
            reader.Start();
            Assert.True(reader.Join(5000));
            Assert.Equal(data, got);
        }
    }
}
