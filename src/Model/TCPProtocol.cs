using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SolteZo.Model
{
    /// <summary>
    /// Frame format: EB 90, UInt32 length, then a body made of a UInt16 sequence number and the
    /// payload, then a UInt16 CRC of the body. All numbers are little-endian as BitConverter writes
    /// them on x86.
    /// </summary>
    class TCPProtocol : ProtocolBase
    {
        public List<byte> PackedData { get; private set; }
        /// <summary>
        /// Shared by all instances; it wraps from 65535 to 0, and the old dictionary entry for a
        /// reused number is overwritten.
        /// </summary>
        public static UInt16 TCPSeq = 1;//TCP协议中的序列号

        /// <summary>
        /// Sequence numbers of the packed commands sent as free commands, so a reply reports the
        /// free flag of the command it answers. Guarded by the SeqCommandDic lock.
        /// </summary>
        private HashSet<UInt16> freeSeqs = new HashSet<UInt16>();//本机FreeCMD 发送情况
        /// <summary>
        /// 存储协议的序列号和对应的命令
        /// </summary>
        public Dictionary<UInt16, string> SeqCommandDic;

        public TCPProtocol()
        {
            _mLog = LogManager.GetLogger("TCPProtocol");
            PackedData = new List<byte>();
            SeqCommandDic = new Dictionary<ushort, string>();
        }

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="s"></param>
        public override void Deserialize(BlockingCircularStream s)
        {
            int readbyte = s.ReadByte();
            int last = s.ReadByte();
            // Bytes are dropped until the EB 90 header is found, so the parser can resync after
            // garbage or a bad frame.
            while (readbyte != 0xEB || last != 0x90)
            {
                readbyte = last;
                last = s.ReadByte();
            }
            try
            {
                //固定部分
                byte[] total = new byte[4];
                s.Read(total, 0, 4);//读取待校验字节数量
                // Length of the body only, covering sequence number and payload but not the header
                // or CRC; e.g. "ABC\r\n" gives 7.
                UInt32 pkgLen = BitConverter.ToUInt32(total, 0);
                //包长度至少包含序列号，且不超过接收缓冲区大小
                if (pkgLen < 2 || pkgLen > ProtocolManager.DefaultCircularBufferSize)
                {
                    _mLog.Error("Invalid packet length: " + pkgLen);
                    return;
                }
                byte[] left = new byte[pkgLen];
                //读取整个数据包
                s.Read(left, 0, (int)pkgLen);
                s.Read(total, 0, 2);//CRC校验
                UInt16 res = BitConverter.ToUInt16(total, 0);

                // On a CRC mismatch the frame is dropped silently and the waiting sender times
                // out.
                if (res == CRC16(left))
                {
                    UInt16 seq = BitConverter.ToUInt16(left, 0);
                    // Replies whose sequence number is unknown, such as late ones after a retry,
                    // are ignored. The dictionary is read and changed under the lock PackData
                    // takes, never while a handler runs.
                    string para = null;
                    bool isfreeCMD = false;
                    lock (SeqCommandDic)
                    {
                        if (SeqCommandDic.ContainsKey(seq))
                        {
                            para = SeqCommandDic[seq];
                            isfreeCMD = freeSeqs.Contains(seq);
                        }
                    }
                    if (para != null)
                    {
                        //严格来说不应该在这里判断是否在IsReadCode中
                        if (SerialProtocol.IsReadCode)
                        {
                            lock (SeqCommandDic) SeqCommandDic.Remove(seq);
                            // Read mode skips 4 bytes: the sequence number plus 2 more leading
                            // payload bytes.
                            OnProtocolGet(new ProtocolItem() { para = para, paras = left.Skip(4).ToList(), value = "", isFree = isfreeCMD });
                        }
                        else if (SerialProtocol.IsUpdateCode)
                        {
                            lock (SeqCommandDic) SeqCommandDic.Remove(seq);
                            // Each byte is turned into two hex digits, so 0x0A becomes "0A" and
                            // byte boundaries are kept.
                            OnProtocolGet(new ProtocolItem(para, string.Join("", left.Skip(2).Select(b=>b.ToString("X2")).ToArray()), isfreeCMD));
                        }
                        else
                        {
                            //移除字典中存储的匹配项!
                            if (!para.Contains("RDWAVE ") && !para.Contains("RFRAM"))
                                lock (SeqCommandDic) SeqCommandDic.Remove(seq);
                            OnProtocolGet(new ProtocolItem(para,Encoding.UTF8.GetString(left, 2, left.Length - 2).TrimEnd(new char[]{ '\r', '\n'}).Trim() , isfreeCMD));
                        }

                    }
                }
            }
            catch(Exception e)//添加日志
            {
                _mLog.Error(e.Message);
            }
        }

        /// <summary>
        /// 清除标签解析后序列号对应的命令，降低占用空间
        /// </summary>
        /// <param name="command"></param>
        public void DeleteLazy(string command)
        {
            // The loop stops right after Remove, because going on with the enumeration after
            // changing the dictionary would throw. PackData's lock keeps it from adding meanwhile.
            lock (SeqCommandDic)
            foreach (var pair in this.SeqCommandDic)
            {
                if (pair.Value.Equals(command))
                {
                    SeqCommandDic.Remove(pair.Key);
                    break;
                }
            }
        }

        /// <summary>
        /// 为要发送的命令进行打包
        /// </summary>
        /// <param name="command">传递的命令</param>
        /// <param name="isFree">该命令是否需要完整发送</param>
        public override void PackData(string command, List<byte> data = null, bool isFree = false)
        {
            try
            {
                if (data == null)
                {
                    string para = command.TrimEnd(new char[]{'\r', '\n'});
                    //存储标识和命令的索引
                    lock (SeqCommandDic)
                    {
                        // An old entry for the same number is removed first, because Add throws on
                        // a duplicate key.
                        if (SeqCommandDic.ContainsKey(TCPSeq))
                        {
                            SeqCommandDic.Remove(TCPSeq);
                        }
                        SeqCommandDic.Add(TCPSeq, para);
                        if (isFree) freeSeqs.Add(TCPSeq); else freeSeqs.Remove(TCPSeq);
                    }
                    PackedData.Clear();
                    PackedData.Add(0xEB);
                    PackedData.Add(0x90);
                    // The length is the UTF-8 byte count of the command plus 2 for the sequence
                    // number.
                    PackedData.AddRange(BitConverter.GetBytes(Encoding.UTF8.GetByteCount(command) + 2));
                    PackedData.AddRange(BitConverter.GetBytes(TCPSeq++));
                    PackedData.AddRange(Encoding.UTF8.GetBytes(command));
                    // Skips the 2 header bytes and the 4 length bytes, so the CRC covers the
                    // sequence number and payload, the same body that Deserialize checks.
                    UInt16 crc = CRC16(PackedData.Skip(6).ToArray());
                    PackedData.AddRange(BitConverter.GetBytes(crc));
                }
                else
                {
                    //存储标识和命令的索引
                    lock (SeqCommandDic)
                    {
                        if (SeqCommandDic.ContainsKey(TCPSeq))
                        {
                            SeqCommandDic.Remove(TCPSeq);
                        }
                        SeqCommandDic.Add(TCPSeq, command);
                        if (isFree) freeSeqs.Add(TCPSeq); else freeSeqs.Remove(TCPSeq);
                    }
                    PackedData.Clear();
                    PackedData.Add(0xEB);
                    PackedData.Add(0x90);
                    // For binary data the dictionary stores the name unchanged, without trimming
                    // the line ending.
                    PackedData.AddRange(BitConverter.GetBytes(data.Count() + 2));
                    PackedData.AddRange(BitConverter.GetBytes(TCPSeq++));
                    PackedData.AddRange(data);
                    UInt16 crc = CRC16(PackedData.Skip(6).ToArray());
                    PackedData.AddRange(BitConverter.GetBytes(crc));
                }
            }
            catch(Exception e)
            {
                _mLog.Error(e.Message);
            }
        }
    }
}
