/*
 * Connects one protocol codec to one communication adapter. The constructor reads timing values
 * from the "TimeList" config node, creates a SerialProtocol, TCPProtocol or UDPProtocol, and
 * starts a background thread that calls the protocol's Deserialize over and over on a shared
 * blocking circular buffer. SetAdapter hooks the adapter's DataReceived event so received bytes
 * are written into that buffer, which means incoming data goes from adapter to buffer to parsing
 * thread to the protocol's callbacks. SendCommand and SendCode work in the other direction:
 * PackData prepares the bytes, the protocol's commandSendEvent is reset, the data is written, and
 * for UART and TCP the call waits for that event within a timeout, notifying the adapter of an
 * error after timeouts. The timeout settings are static, so each new manager overwrites the values
 * read by earlier ones.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace SolteZo.Model
{
    #region 协议管理基类
    /// <summary>
    /// 基协议类
    /// </summary>
    class ProtocolManager
    {
        /// <summary>
        /// Shared by two threads: the adapter's receive thread writes into it through
        /// Adapter_DataReceived, and the parsing thread started in the constructor reads from it.
        /// </summary>
        private BlockingCircularStream mBlockStream;
        private ILog logger;

        /// <summary>
        /// Null until SetAdapter is called; while it is null SendCommand returns false and SendCode
        /// does nothing.
        /// </summary>
        private CommAdapter mComm;
        public ProtocolBase mProtocol { get; private set; }

        /// <summary>
        /// Size of the receive buffer in bytes; TCPProtocol also rejects any packet length above
        /// this value.
        /// </summary>
        public const int DefaultCircularBufferSize = 65535;

        /// <summary>
        /// 控制是否一直异步解析数据
        /// </summary>
        private bool IsDeserialize;
        /// <summary>
        /// TCP/IP命令超时时间
        /// </summary>
        public static int TCPIPCommandMaxPeriod;
        /// <summary>
        /// UART命令超时时间
        /// </summary>
        public static int UartCommandMaxPeriod;

        private AutoResetEvent uartCommandPeriodEvent = new AutoResetEvent(false);
        /// <summary>
        /// 异步解析数据线程
        /// </summary>
        private Thread th;
        /// <summary>
        /// 串口检测命令超时次数
        /// </summary>
        public static int UartCommandReflectCount;
        /// <summary>
        /// TCP/IP负责打码多条命令之间的延时时间
        /// </summary>
        private int TcpEachCommandPeriod;
        /// <summary>
        /// 串口采用多条命令之间没有延时，因此采用本变量记录超时次数
        /// </summary>
        private int reflectCount = 0;
        /// <summary>
        /// 管理器的构造函数
        /// </summary>
        /// <param name="style"></param>
        public ProtocolManager(ProtocolStyle style)
        {
            var timelist = AppCfgService.GetNode("TimeList");
            // Created before the thread starts at the Start call below, because DeserializeData
            // calls mProtocol at once. CreateProtocol returns null for a style it does not list.
            mProtocol = CreateProtocol(style);
            UartCommandReflectCount = Convert.ToInt32(AppCfgService.GetSecondNode(timelist, "UartCommandReflectCount").GetAttribute("Value"));
            TcpEachCommandPeriod = Convert.ToInt32(AppCfgService.GetSecondNode(timelist, "TCPIPEachCommandPeriod").GetAttribute("Value"));
            logger = LogManager.GetLogger(style.ToString());
            // The buffer must exist before the parsing thread starts, since the thread's first
            // Deserialize call reads from it.
            mBlockStream = new BlockingCircularStream(DefaultCircularBufferSize);
            TCPIPCommandMaxPeriod = Convert.ToInt32(AppCfgService.GetSecondNode(timelist, "TCPIPCommandMaxPeriod").GetAttribute("Value"));
            UartCommandMaxPeriod = Convert.ToInt32(AppCfgService.GetSecondNode(timelist, "UartCommandMaxPeriod").GetAttribute("Value"));
            // Set before Start so the loop in DeserializeData runs; only the finalizer sets it
            // back to false.
            IsDeserialize = true;
            th = new Thread(DeserializeData);
            // A background thread, so it never keeps the process alive after the application
            // exits.
            th.IsBackground = true;
            th.Start();//开启实时解析数据线程
            // No data reaches the buffer until SetAdapter attaches an adapter.
            mComm = null;
        }
        /// <summary>
        /// 实时解析数据子线程函数
        /// </summary>
        private void DeserializeData()
        {
            // Each Deserialize call blocks on the stream until it has read one whole message, so
            // messages are handled one at a time on this thread.
            while (IsDeserialize)
            {
                mProtocol.Deserialize(mBlockStream);
            }
        }
        /// <summary>
        /// 析构函数
        /// </summary>
        ~ProtocolManager()
        {
            // Clearing the flag stops the parsing loop only after the Deserialize call in progress
            // returns.
            IsDeserialize = false;
        }
        /// <summary>
        /// 设置适配器
        /// </summary>
        /// <param name="adapter">适配器</param>
        public void SetAdapter(CommAdapter adapter)
        {
            // The old adapter is unhooked first so its data no longer reaches this buffer and the
            // handler is never attached to one adapter twice.
            if (mComm != null)
            {
                mComm.DataReceived -= Adapter_DataReceived;
            }
            // A null adapter detaches the old one, so SendCommand no longer writes to it.
            mComm = adapter;
            if (adapter != null)
            {
                mComm.DataReceived += Adapter_DataReceived;
            }
        }
        /// <summary>
        /// 监听处理数据接受事件
        /// </summary>
        /// <param name="sender">适配器</param>
        /// <param name="data">适配器传送过来的数据</param>
        /// <param name="count">数据长度</param>
        private void Adapter_DataReceived(CommAdapter sender, byte[] data, int count)
        {
            try
            {
                // Runs on the adapter's receive thread. A failed write is logged and that chunk is
                // lost, but the exception does not reach the adapter's receive loop.
                mBlockStream.Write(data, 0, count);
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
            }
        }

        /// <summary>
        /// 发送命令
        /// </summary>
        /// <param name="data">命令</param>
        /// <param name="ip">目的IP（TCP发送方无效）</param>
        /// <param name="isfree">是否不进入处理缓存队列（true:直接发送=>不加入命令队列；false:命令队列发送）</param>
        /// <returns>发送成功true,否则false</returns>
        public bool SendCommand(string data, System.Net.IPEndPoint ip = null, bool isfree = false)
        {
            // The lock makes sends one at a time: a command is packed, written and awaited before
            // the next one starts, so no two sends overlap on PackedData or commandSendEvent.
            lock (this)
            {
                if (mComm != null)
                {
                    if (mComm is UartAdapter)
                    {
                        // For UART, PackData stores the command string unchanged as PackedData and
                        // its trimmed form as the para that replies are matched to.
                        mProtocol.PackData(data, null, isfree);
                        mProtocol.commandSendEvent.Reset();
                        mComm.WriteData((mProtocol as SerialProtocol).PackedData);
                        // The wait takes place only while App.IsHeartBegin is true. When it is
                        // false, the else branch runs and the timeout count is reset.
                        if (App.IsHeartBegin && !mProtocol.commandSendEvent.WaitOne(UartCommandMaxPeriod))
                        {
                            reflectCount++;
                            logger.Error((mProtocol as SerialProtocol).PackedData.TrimEnd('\r', '\n') + "超时！");
                            // Example with UartCommandReflectCount 3: the first two timeouts in a
                            // row leave reflectCount at 1 and 2 and still return true. The third
                            // makes it 3, which is greater than 2, so the count is reset,
                            // "UartDisconnect" is sent and false is returned.
                            if (reflectCount > UartCommandReflectCount - 1)
                            {
                                reflectCount = 0;
                                mComm.NotifyCommErr("UartDisconnect");
                                return false;
                            }
                        }
                        else
                        {
                            reflectCount = 0;
                        }
                    }
                    else if (mComm is TcpAdapter)
                    {
                        // TCP waits TcpEachCommandPeriod milliseconds before every command and
                        // then makes up to 3 attempts.
                        int Count = 0;
                        Thread.Sleep(TcpEachCommandPeriod);
                        // If App.IsHeartBegin is false at this point, the loop body never runs,
                        // nothing is written and the method returns true.
                        while (App.IsHeartBegin && Count < 3)
                        {
                            // The command is packed again on every attempt, so each retry has its
                            // own sequence number.
                            mProtocol.PackData(data, null, isfree);
                            mProtocol.commandSendEvent.Reset();
                            mComm.WriteData((mProtocol as TCPProtocol).PackedData.ToArray(), 0, (mProtocol as TCPProtocol).PackedData.Count);
                            // The loop ends on a signalled reply, or when the heartbeat stops
                            // during the wait.
                            if (!App.IsHeartBegin || mProtocol.commandSendEvent.WaitOne(TCPIPCommandMaxPeriod))
                                break;
                            logger.Error(data + "超时！");
                            Count++;
                        }
                        // Count reaches 3 only after three timed-out attempts in a row; the
                        // adapter is then notified and the method returns false.
                        if (Count == 3)
                        {
                            mComm.NotifyCommErr("TCPDisconnect");
                            return false;
                        }
                    }
                    else if (mComm is UdpAdapter)
                    {
                        // A null ip keeps the adapter's previous target. UDP always packs with
                        // isFree false and does not wait for a reply.
                        if (ip != null)
                        {
                            (mComm as UdpAdapter).AddrWantToSend = ip;
                        }
                        mProtocol.PackData(data, null, false);
                        mComm.WriteData((mProtocol as UDPProtocol).PackedData);
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Sends a raw byte block and is not under SendCommand's lock. For UART only the "Single"
        /// or "Multi" marker is packed, which sets the reply's para, and the bytes are written
        /// without framing. TCP frames the bytes with the marker as the command. No other adapter
        /// kind sends anything.
        /// </summary>
        public void SendCode(List<byte> data, bool isSingle)
        {
            if (mComm != null)
            {
                if(mComm is UartAdapter)
                {
                    mProtocol.PackData(isSingle ? "Single" : "Multi", null, false);
                    mProtocol.commandSendEvent.Reset();
                    mComm.WriteData(data.ToArray(), 0, data.Count);
                    // One wait of 10 seconds with no retry; a timeout sends "UartDisconnect".
                    if (!mProtocol.commandSendEvent.WaitOne(10000))
                        mComm.NotifyCommErr("UartDisconnect");
                }
                else if(mComm is TcpAdapter)
                {
                    mProtocol.PackData(isSingle ? "Single" : "Multi", data, false);
                    mProtocol.commandSendEvent.Reset();
                    mComm.WriteData((mProtocol as TCPProtocol).PackedData.ToArray(), 0, (mProtocol as TCPProtocol).PackedData.Count);
                    // TCP waits 1 second, also without a retry.
                    if (!mProtocol.commandSendEvent.WaitOne(1000))
                        mComm.NotifyCommErr("TCPDisconnect");
                }
            }
        }
        /// <summary>
        /// 创建协议
        /// </summary>
        /// <returns>协议</returns>
        private ProtocolBase CreateProtocol(ProtocolStyle style)
        {
            // Maps each ProtocolStyle to its codec; any other value falls through to return null.
            switch (style)
            {
                case ProtocolStyle.SerialPro:
                    return new SerialProtocol();
                case ProtocolStyle.TCPPro:
                    return new TCPProtocol();
                case ProtocolStyle.UDPPro:
                    return new UDPProtocol();
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// 广播函数(Udp独有函数)
        /// </summary>
        /// <param name="data"></param>
        public void Boardcast(string data)
        {
            // Packs the string and hands it to the adapter's Broadcast, without the lock or reply
            // wait that SendCommand uses.
            mProtocol.PackData(data, null, false);
            mComm.Broadcast((mProtocol as UDPProtocol).PackedData);
        }
        /// <summary>
        /// 服务器广播函数（Udp独有函数）
        /// </summary>
        /// <param name="data"></param>
        public void BoardcastServer(string data)
        {
            // Same as Boardcast, but the data goes through UdpAdapter.BroadcastServer.
            mProtocol.PackData(data, null, false);
            (mComm as UdpAdapter).BroadcastServer((mProtocol as UDPProtocol).PackedData);
        }  

    }
    #endregion
}
