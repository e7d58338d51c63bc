/*
 * Base for protocol parsers: subclasses turn a BlockingCircularStream into ProtocolItem values,
 * pack outgoing commands, and hand each parsed item to OnProtocolGet, which raises
 * ProtocolGetEvent and then signals commandSendEvent for a thread waiting on a reply. It also
 * supplies a CRC16 checksum for subclasses.
 */
namespace SolteZo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using log4net;
    using System.Threading;

    /// <summary>
    /// 定义了通讯的基类
    /// </summary>
    internal abstract class ProtocolBase
    {
        /// <summary>
        /// 日志点
        /// </summary>
        protected ILog _mLog;

        /// <summary>
        /// 同步事件
        /// </summary>
        public AutoResetEvent commandSendEvent = new AutoResetEvent(false);

        /// <summary>
        /// 接收数据解析函数
        /// </summary>
        /// <param name="s"></param>
        public abstract void Deserialize(BlockingCircularStream s);

        /// <summary>
        /// 发送参数，并进行序列化函数
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="isFree"></param>
        public abstract void PackData(string command, List<byte> data = null, bool isFree = false);

        /// <summary>
        /// 定义事件，将命令读出来
        /// </summary>
        public event Action<ProtocolItem> ProtocolGetEvent;

        /// <summary>
        /// 命令读出来
        /// </summary>
        /// <param name="item"></param>
        public void OnProtocolGet(ProtocolItem item)
        {
            // With no subscriber the item is dropped and commandSendEvent is not set, so a waiting
            // thread is not released.
            if (ProtocolGetEvent != null)
            {
                ProtocolGetEvent(item);
                commandSendEvent.Set();
            }
        }

        /// <summary>
        /// 计算CRC16校验值
        /// </summary>
        protected ushort CRC16(byte[] bytes)
        {
            // CRC-16 in the reflected form with polynomial 0xA001 and start value 0xFFFF, as used
            // by Modbus RTU; an empty array returns 0xFFFF unchanged.
            int crc = 0xFFFF;
            for (int j = 0; j < bytes.Length; j++)
            {
                crc = crc ^ bytes[j];
                for (byte i = 0; i < 8; i++)
                {
                    var t = crc & 1;
                    crc = crc >> 1;
                    crc = crc & 0x7fff;
                    if (t == 1)
                    {
                        crc = crc ^ 0xA001;
                    }
                    crc = crc & 0xffff;
                }
            }
            return (ushort)crc;
        }
    }
}
