/*
 * Parses replies on a serial line where each command gets one reply before the next command is
 * sent. PackData records the last command, with CR/LF removed, in a single shared ProtocolItem.
 * Deserialize reports each reply through OnProtocolGet using that same item, so a reply is tied to
 * whichever command was packed last. Two static flags switch Deserialize between three modes: one
 * raw byte, a byte block framed by AA 55 … 55 AA, or text ending in CR LF.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolteZo.Model
{
    /// <summary>
    /// 命令封装类
    /// </summary>
    class ProtocolItem
    {
        /// <summary>
        /// 是否绕过协议管理器中的缓存机制直接发送
        /// </summary>
        public bool isFree;
        public string para;
        public string value;
        public List<byte> paras;

        public ProtocolItem()
        { 

        }
        public ProtocolItem(string para, string value, bool isFree = false)
        {
            this.para = para;
            this.value = value;
            this.isFree = isFree;
            this.paras = new List<byte>();
        }
    }
    #region 串口协议 只解析一条命令 下条命令在指令收到反馈后发送
    /// <summary>
    /// 串口解析数据类
    /// 
    /// </summary>
    class SerialProtocol : ProtocolBase
    {
        /// <summary>
        /// One item is reused for every command and reply, so handlers get the same object each
        /// time and its fields change with the next reply.
        /// </summary>
        private ProtocolItem protocolItem;
        public string PackedData { get; set; }
        public static bool IsUpdateCode = false;
        public static bool IsReadCode = false;
        /// <summary>
        /// 串口中不存在命名通道的问题,但是存在一问一答
        /// </summary>
        /// <param name="s"></param>
        public override void Deserialize(BlockingCircularStream s)
        {
            List<char> payload = new List<char>();
                int last = s.ReadByte();
                if (IsUpdateCode)
                {
                    // Update mode reports the single byte as uppercase hex with no padding; for
                    // example 0x0A gives "A" and 0x3C gives "3C".
                    protocolItem.value = last.ToString("X");
                    OnProtocolGet(protocolItem);
                    return;
                }
                else if (IsReadCode)
                {
                    int c = s.ReadByte();
                    protocolItem.paras.Clear();
                    // Skips bytes until the pair AA 55 is found, then collects bytes until 55 AA.
                    // For example, 01 AA 55 10 20 55 AA gives paras [0x10, 0x20], and neither
                    // marker is kept.
                    while (last != 0xAA || c != 0x55)
                    {
                        last = c;
                        c = s.ReadByte();
                    }
                    last = s.ReadByte();
                    c = s.ReadByte();
                    while (last != 0x55 || c != 0xAA)
                    {
                        protocolItem.paras.Add((byte)last);
                        last = c;
                        c = s.ReadByte();
                    }
                    protocolItem.value = "";
                    OnProtocolGet(protocolItem);
                    return;
                }
                //字符串解析
                int cc = s.ReadByte();
                // Text mode reads until CR LF, turning each byte into one char; the CR LF is
                // consumed but not stored.
                while (last != 0x0d || cc != 0x0a)
                {
                    payload.Add((char)last);
                    last = cc;
                    cc = s.ReadByte();
                }
                // A reply that comes while no command has been packed, as after construction, is
                // read and then dropped.
                if (!protocolItem.para.Equals(""))
                {
                    protocolItem.value = new string(payload.ToArray()).Trim();
                    OnProtocolGet(protocolItem);
                }              
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public SerialProtocol()
        {
            protocolItem = new ProtocolItem("", "");
            _mLog = LogManager.GetLogger("SerialProtocol");
        }
        /// <summary>
        /// 把需要发送的命令封装传递到串口中进行发送
        /// </summary>
        /// <param name="command">传递的命令</param>
        /// <param name="isFree">是否直接发送命令，不需要到队列中去</param>
        public override void PackData(string command, List<byte> data = null, bool isFree = false)
        {
            // para holds the command without trailing CR/LF for matching, while PackedData keeps
            // the full string that is written to the port.
            protocolItem.para = command.TrimEnd(new char[]{'\r', '\n'});
            protocolItem.isFree = isFree;
            protocolItem.value = "";
            PackedData = command;
        }
    }
    #endregion
}
