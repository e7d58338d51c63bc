using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SolteZo.Model
{
    //广播包格式定义

    class UDPProtocol : ProtocolBase
    {
        public List<byte> PackedData { get; private set; }
        string Res_string;

        public UDPProtocol()
        {
            _mLog = LogManager.GetLogger("UDPProtocol");
            PackedData = new List<byte>();
        }

        /// <summary>
        /// 广播包数据处理部分，不需要考虑TCP方式，TCP模式下直接置0.
        /// </summary>
        /// <param name="command">命令</param>
        public override void PackData(string command, List<byte> data = null, bool isFree = false)
        {
                PackedData.Clear();
                //使用TCP广播
                if (command.Contains("Server"))
                {
                    PackedData.AddRange(Encoding.ASCII.GetBytes("Server"));
                    PackedData.AddRange(Encoding.ASCII.GetBytes(command.Replace("Server ", "")));
                }
                else if(command.Contains("init"))
                {
                    // The bytes after this prefix are fixed except for the local host name, which
                    // changes the packet length.
                    PackedData.AddRange(Encoding.ASCII.GetBytes("SOLDERIO"));
                    PackedData.Add(0x00);
                    PackedData.Add(0x15);
                    PackedData.Add(0x00);
                    PackedData.Add(0xf0);
                    PackedData.Add(0xff);
                    PackedData.AddRange(Encoding.ASCII.GetBytes(System.Net.Dns.GetHostName()));
                    PackedData.Add(0xc0);
                    PackedData.Add(0xa8);
                    PackedData.Add(0x01);
                }
                else
                {
                    // Every other command sends only the prefix and ignores the command text.
                    PackedData.AddRange(Encoding.ASCII.GetBytes("SOLDERIO"));
                }
        }

        /// <summary>
        /// Does nothing and returns at once; with a UDP manager the parsing thread keeps calling it
        /// in a busy loop.
        /// </summary>
        public override void Deserialize(BlockingCircularStream s)
        {
         
        }
    }
}
