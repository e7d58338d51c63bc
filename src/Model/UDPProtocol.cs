/*
 * Handles UDP traffic as plain text. PackData stores the command string unchanged in PackedData,
 * and Deserialize reads bytes until CR LF and reports that text as the reply to the last stored
 * command.
 */
using System;

namespace SolteZo.Model
{
    class UDPProtocol : ProtocolBase
    {
        public string PackedData { get; set; }


        public UDPProtocol()
        {
            _mLog = log4net.LogManager.GetLogger("UDPProtocol");
        }

        //阻塞方式接收数据流，当收到一个有效数据包，回调 ProtocolBase.ProtocolGet() 函数
        public override void Deserialize(BlockingCircularStream s)
        {
            var dataBuffer = new System.Collections.Generic.List<char>();
            int currentByte = s.ReadByte(), nextByte = s.ReadByte();

            // Each byte becomes one char, so UTF-8 text longer than one byte per character is not
            // decoded; the ending CR LF is consumed and not stored.
            while (!(currentByte == '\r' && nextByte == '\n'))
            {
                dataBuffer.Add((char)currentByte);
                currentByte = nextByte;
                nextByte = s.ReadByte();
            }
            // The reply is matched to the last command packed; before PackData runs it is matched
            // to no command.
            OnProtocolGet(new ProtocolItem((PackedData ?? "").TrimEnd('\r','\n'), new string(dataBuffer.ToArray()).TrimEnd(),false));
        }

        //打包命令,如果是UDP协议，则不需要组合
        public override void PackData(string command, System.Collections.Generic.List<byte> data, bool isFree = false)
        {
            PackedData = command;
        }
    }
}
