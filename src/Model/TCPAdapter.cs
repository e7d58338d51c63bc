/*
 * Sends and receives over TCP, either as a client connected to one server or as a server accepting
 * devices. In server mode, Open starts listening and a thread-pool loop that accepts connections.
 * It keeps only those from App.gConnecttedIp and gives each a background receive thread, storing
 * the socket and thread in two dictionaries keyed by the bare IP string. In client mode, Open
 * connects, sends a first line taken from UdpAdapter.Dic_IpAndMac for the local address, and
 * starts a receive loop. Received chunks go to NotifyDataRcv and failures go to NotifyCommErr.
 * Writes are serialized by a mutex and go to AddrWantToSend, to every client, or to the one client
 * socket.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;


namespace SolteZo.Model
{
    #region TCP对象配置
    /// <summary>
    /// TCP适配器配置类
    /// </summary>
    class TcpAdapter : CommAdapter
    {
        #region 成员

        //声明一个事件
        public delegate void ClientConnectedEventHandler(CommAdapter sender, string connectData);
        /// <summary>
        /// Raised with "Connected" on the listening thread after a client from the allowed IP has
        /// been accepted and its receive thread started.
        /// </summary>
        public event ClientConnectedEventHandler ClientConnected;

        private AutoResetEvent recivedatasignal = new AutoResetEvent(true);
        /// <summary>
        /// Each write method holds this mutex for its whole send and releases it in finally, so
        /// bytes written from different threads don't interleave on a socket.
        /// </summary>
        protected Mutex mWriteLock = new Mutex();
        public IPAddress DestIp;                    //服务器IP
        public int DestPort;                        //端口
        public IPEndPoint DestFullAddr;             //服务器节点
        private Socket _mSocket;                    //服务器/客户端socket对象
        public IPEndPoint LocalFullAddr;            //本机节点
        public NetType Type;
        /// <summary>
        /// Keys are IPAddress.ToString() without the port, so each device has at most one socket
        /// and one thread entry.
        /// </summary>
        private Dictionary<string, Socket> dic_ClientSocket;
        private Dictionary<string, Thread> dic_ClientThread;
        /// <summary>
        /// Set after Open succeeds in either mode and cleared only by Close. The accept loop checks
        /// it after each Accept returns, and IsOpened reports it.
        /// </summary>
        private bool Flag_Listen;                   //是否监听
        /// <summary>
        /// Used only in server mode: null means send to every client, otherwise only its address is
        /// used to find the socket and its port is ignored.
        /// </summary>
        public IPEndPoint AddrWantToSend;           //服务器要发送的下位机IP
        #endregion
        public TcpAdapter(string strDesc, NetType type)
        {
            mLog = LogManager.GetLogger("TcpAdapter");
            Type = type;
            dic_ClientSocket = new Dictionary<string, Socket>();
            dic_ClientThread = new Dictionary<string, Thread>();
            // The description is split on ':' and its first field is not read. A server takes its
            // port from field 1, so "a:8000" listens on port 8000 on all interfaces; a client
            // takes its IP from field 1 and its port from field 2.
            var res = strDesc.Split(':');
            if (type == NetType.TCPServer)
            {
                LocalFullAddr = new IPEndPoint(IPAddress.Any, int.Parse(res[1]));
                _mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Binding happens here, so a port that is already taken throws from the
                // constructor and not from Open.
                _mSocket.Bind(LocalFullAddr);
            }
            else
            {
                DestIp = IPAddress.Parse(res[1]);
                DestPort = int.Parse(res[2]);
                DestFullAddr = new IPEndPoint(DestIp, DestPort);
                _mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            }
        }

        public override bool Open()
        {
            try
            {
                //服务器监听
                if (Type == NetType.TCPServer)
                {
                    // Allows up to 100 pending connections before the accept loop picks them up.
                    _mSocket.Listen(100);
                    Flag_Listen = true;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ListenConnecting));
                }
                //客户端连接
                else if(Type==NetType.TCPClient)
                {
                    // An already connected socket is left alone, so calling Open again does not
                    // reconnect or start a second receive loop; it still calls
                    // CommFactory.AddComm.
                    if(!_mSocket.Connected)
                    {
                        // The first line is looked up by the local address chosen for this
                        // connection. A missing key throws, and the catch reports it and returns
                        // false after the connect has already succeeded.
                        _mSocket.Connect(DestFullAddr);
                        //连接之后先发送该机信息
                        WriteData(UdpAdapter.Dic_IpAndMac[(_mSocket.LocalEndPoint as IPEndPoint).Address] + "\r\n");
                        ThreadPool.QueueUserWorkItem(new WaitCallback(RecieveDataFromServer));

                        Flag_Listen = true;
                    }
                    
                }
                // The adapter is registered only when no step above threw; Close removes it again.
                CommFactory.AddComm(this);
            }
            catch (Exception e)
            {
                //异常的情况下要抛给专门的适配器管理类处理异常情况
                NotifyCommErr(e.Message);
                // Listen and connect failures are reported through NotifyCommErr rather than
                // thrown, and the caller sees false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 关闭指定IP的客户端（服务器中使用）
        /// </summary>
        /// <param name="ipstr"></param>
        public void CloseClient(string ipstr)
        {
            // The client's thread is not aborted. Closing its socket makes the blocking Receive in
            // ReceiveData throw, and because the entry is already gone that loop ends quietly.
            lock (dic_ClientSocket)
            {
                if (dic_ClientSocket.ContainsKey(ipstr))
                {
                    dic_ClientSocket[ipstr].Close();
                    dic_ClientSocket.Remove(ipstr);
                }
            }
            lock (dic_ClientThread)
            {
                if (dic_ClientThread.ContainsKey(ipstr))
                {
                    dic_ClientThread.Remove(ipstr);
                }
            }
        }

        /// <summary>
        /// 关闭TCP连接、释放资源
        /// </summary>
        public override void Close()
        {
            // All client sockets are closed and their threads aborted before the listening socket,
            // each dictionary under its own lock.
            lock (dic_ClientSocket)
            {
                foreach (var sock in dic_ClientSocket)
                {
                    sock.Value.Close();
                }

                dic_ClientSocket.Clear();
            }
            lock (dic_ClientThread)
            {
                foreach (var th in dic_ClientThread)
                {
                    th.Value.Abort();
                }

                dic_ClientThread.Clear();
            }
            // Cleared before the listening socket is closed: the pending Accept then throws, the
            // catch reports it, and the loop sees the flag is false and exits.
            Flag_Listen = false;
            if (_mSocket != null)
            {
                _mSocket.Close();
                // After this, client-mode writes take the no-socket branch instead of using a
                // closed socket.
                _mSocket = null;
            }
            CommFactory.DeleteComm(this);
        }

        /// <summary>
        /// 接收函数
        /// </summary>
        /// <param name="sokConnectionparn"></param>
        private void ReceiveData(object sokConnectionparn)
        {
            // Runs on its own background thread for each accepted client, started by
            // ListenConnecting with the accepted socket.
            Socket sokConnection = sokConnectionparn as Socket;
            bool Flag = true;
            // The client IP is known from the start, so cleanup after an error can find this
            // socket in the dictionaries even when no data came.
            string ClientIp = (sokConnection.RemoteEndPoint as IPEndPoint).Address.ToString();
            while (Flag)
            {
                // A new 1 KB buffer is used for each read. A message longer than 1024 bytes
                // arrives in several chunks, and the protocol layer's stream reads join them.
                byte[] buffer = new byte[1024];
                // 将接受到的数据存入到输入 buffer 中，并返回其字节数组的长度
                int count = -1;
                try
                {
                    count = sokConnection.Receive(buffer);
                    if (count > 0)
                    {
                        // IsReceiving is true only while this chunk is passed on and logged.
                        IsReceiving = true;
                        NotifyDataRcv(buffer, count);
                        mLog.Debug(BitConverter.ToString(buffer, 0, count));
                        IsReceiving = false;
                    }
                    else
                    {
                        // A return of 0 means the peer closed the connection, which ends the
                        // loop as a receive error does.
                        throw new SocketException((int)SocketError.Disconnecting);
                    }
                }
                catch (ThreadAbortException)
                {

                }
                catch (Exception e)
                {
                    Flag = false;
                    if (sokConnection != null)
                    {
                        // Only this connection's own entries are removed. When the device has
                        // connected again, its new connection replaced them and this one ends
                        // quietly.
                        lock (dic_ClientSocket)
                        {
                            Socket stored;
                            // Example of a reconnect: ListenConnecting has already put the
                            // device's new socket under the same IP, so stored differs from this
                            // socket. Only the old socket is closed, and no error is reported.
                            if (!dic_ClientSocket.TryGetValue(ClientIp, out stored) || stored != sokConnection)
                            {
                                sokConnection.Close();
                                break;
                            }
                            // CloseClient locks dic_ClientSocket again; Monitor locks can be
                            // re-entered by the same thread, so this does not block.
                            CloseClient(ClientIp);
                        }
                        mLog.Error(e.Message);
                        sokConnection = null;
                        // When the PC still reports a network, the message names the client's IP;
                        // otherwise the PC's own link is reported as down.
                        if (IsConnected)
                        {
                            NotifyCommErr(ClientIp + " Disconnect");
                        }
                        else
                        {
                            NotifyCommErr("Internet Disconnect");
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the error this call leaves.
        /// </summary>
        [DllImport("sensapi.dll", EntryPoint = "IsNetworkAlive", SetLastError = true)]
        private static extern bool IsNetworkAlive(out int connectionDescription);

        [DllImport("winInet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(ref IntPtr dwFlag, int dwReserved);
        /// <summary>
        /// 判断是否已连接下位机
        /// </summary>
        public bool IsConnected
        {
            get
            {
                //通过API：IsNetworkAlive判断当前电脑是否有网络连接。
                int desc;
                // desc tells the kind of connection. Only when it equals LanNetworkConnectedFlag
                // (1) is InternetGetConnectedState asked as well, and its answer replaces isNet;
                // otherwise the IsNetworkAlive result is returned as is.
                bool isNet = IsNetworkAlive(out desc);
                // A non-zero error code is only written to the console; the result is still
                // returned.
                if (Marshal.GetLastWin32Error() != 0)
                {
                    Console.WriteLine(string.Format("通过{0}非托管DLL函数，获取网络状态时，遇到异常！", "IsNetworkAlive"));
                }

                if (isNet)
                {
                    if (desc == LanNetworkConnectedFlag)
                    {
                        IntPtr dwFlag = new IntPtr();
                        isNet = InternetGetConnectedState(ref dwFlag, 0);
                        if (Marshal.GetLastWin32Error() != 0)
                        {
                            Console.WriteLine(string.Format("通过{0}非托管DLL函数，获取网络状态时，遇到异常！", "InternetGetConnectedState"));
                        }
                    }
                }
                return isNet;
            }
        }

        const int LanNetworkConnectedFlag = 1;

        /// <summary>
        /// 客户端主动接受服务器发送的数据
        /// </summary>
        private void RecieveDataFromServer(object state)
        {
            // The client-mode receive loop runs on a thread-pool thread and reads from the single
            // connected socket.
            bool Flag = true;

            while (Flag)
            {
                byte[] buffer = new byte[1024];
                int count = -1;
                try
                {
                    count = _mSocket.Receive(buffer);
                    if(count>0)
                    {
                        IsReceiving = true;
                        // The two control strings match only when a whole chunk equals them
                        // exactly. A chunk that carries them together with other bytes is passed
                        // to NotifyDataRcv as data.
                        if (Encoding.ASCII.GetString(buffer, 0, count).Equals("Forced to Disconnect"))
                        {
                            NotifyCommErr("Forced to Disconnect");
                        }
                        else if (Encoding.ASCII.GetString(buffer, 0, count).Equals("Laser Out"))
                        {
                            NotifyCommErr("Laser Out");
                        }
                        else
                            NotifyDataRcv(buffer, count);
                        mLog.Debug(BitConverter.ToString(buffer, 0, count));
                        IsReceiving = false;
                    }
                    else
                    {
                        // A return of 0 means the server closed the connection, which ends the
                        // loop as a receive error does.
                        throw new SocketException((int)SocketError.Disconnecting);
                    }
                }
                catch (Exception e)
                {
                    // Any receive failure, including the server closing the connection, ends the
                    // loop and reports a localized message. The socket itself is not closed here.
                    Flag = false;
                    mLog.Error(e.Message);
                    NotifyCommErr(Language.LanguageService.GetString("Network interface error!"));

                }
            }
        }

        /// <summary>
        /// 服务器监听客户端发送的数据
        /// </summary>
        private void ListenConnecting(object state)
        {
            // Runs on a thread-pool thread and blocks in Accept until a connection arrives or the
            // listening socket is closed.
            while (Flag_Listen)
            {
                try
                {
                    //挂起，等待用户请求    
                    Socket ServerClient = _mSocket.Accept();
                    //只接受指定IP的连接
                    if (App.gConnecttedIp.Equals((ServerClient.RemoteEndPoint as IPEndPoint).Address))
                    {
                        // The key is the bare address string, the same form CloseClient and the
                        // write methods use.
                        string ip = (ServerClient.RemoteEndPoint as IPEndPoint).Address.ToString();
                        // A device that connects again replaces its old connection, which is
                        // closed, and its entries are stored before its receive thread starts.
                        CloseClient(ip);
                        // A background thread, so client threads do not keep the process alive.
                        Thread receiveThread = new Thread(ReceiveData);
                        receiveThread.IsBackground = true;
                        lock (dic_ClientThread)
                        {
                            dic_ClientThread.Add(ip, receiveThread);
                        }
                        lock (dic_ClientSocket)
                        {
                            dic_ClientSocket.Add(ip, ServerClient);
                        }
                        receiveThread.Start(ServerClient);
                        NotifyClientConnected("Connected");
                    }
                    else
                    {
                        // Connections from any other address are closed at once without being
                        // reported.
                        ServerClient.Close();
                    }
                }
                catch (Exception e)
                {
                    // Accept errors are reported and the loop goes on as long as Flag_Listen is
                    // still true.
                    NotifyCommErr(e.Message);
                }
            }
        }
        /// <summary>
        /// 向TCP发送字符串
        /// </summary>
        /// <param name="text">字符串</param>
        public override void WriteData(string text)
        {
            // Encodes the text as UTF-8 and, while holding the mutex, sends it to one client, to
            // all clients, or to the server.
            mWriteLock.WaitOne();
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            try
            {
                if (Type == NetType.TCPServer)
                {
                    //向指定IP发送
                    if (AddrWantToSend != null)
                    {
                        // ListenConnecting stores keys as the bare IP, so the lookup uses the
                        // address alone, under the lock that guards the dictionary.
                        Socket target;
                        lock (dic_ClientSocket)
                        if (dic_ClientSocket.TryGetValue(AddrWantToSend.Address.ToString(), out target))
                        {
                            // If no socket is stored for the target address or it is no longer
                            // connected, the text is dropped without any report.
                            if (target.Connected)
                                target.Send(buffer);
                        }
                    }
                    else
                    {
                        Boradcast(buffer, 0, buffer.Length);
                    }
                }
                else if (_mSocket != null && _mSocket.Connected)
                {
                    _mSocket.Send(buffer);
                }
                else
                {
                    // A client with no socket or no connection reports the message instead of
                    // throwing.
                    NotifyCommErr("远程主机关闭了一个现有的连接");
                }
            }
            catch (SocketException)
            {
                NotifyCommErr("远程主机关闭了一个现有的连接");
            }
            finally
            {
                mWriteLock.ReleaseMutex();
            }
            
        }
        /// <summary>
        /// 向TCP发送字符串
        /// </summary>
        /// <param name="text">字符串</param>
        public override void WriteLine(string text)
        {
            // Same routing as WriteData(string), with a single '\n' appended before encoding.
            mWriteLock.WaitOne();
            text = text + '\n';
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            try
                   {
                       if (Type == NetType.TCPServer)
                       {
                           //向指定IP发送
                           if (AddrWantToSend != null)
                           {
                               Socket target;
                               lock (dic_ClientSocket)
                               if (dic_ClientSocket.TryGetValue(AddrWantToSend.Address.ToString(), out target))
                               {
                                   if (target.Connected)
                                       target.Send(buffer);
                               }
                           }
                           else
                           {
                               Boradcast(buffer, 0, buffer.Length);
                           }
                       }
                       else if (_mSocket != null && _mSocket.Connected)
                       {
                           _mSocket.Send(buffer);
                       }
                       else
                       {
                           NotifyCommErr("远程主机关闭了一个现有的连接");
                       }
                   }
                   catch (SocketException)
                   {
                       NotifyCommErr("远程主机关闭了一个现有的连接");
                   }
                   finally
                   {
                        mWriteLock.ReleaseMutex();
                   }
        }
        /// <summary>
        /// 向TCP发送byte数组
        /// </summary>
        /// <param name="buffer">发送的数据</param>
        /// <param name="offset">开始发送的位置</param>
        /// <param name="count">发送的数据量</param>
        public override void WriteData(byte[] buffer, int offset, int count)
        {
            // Unlike the string versions, this overload also catches and logs other exceptions. In
            // client mode with a null socket it sends nothing and reports nothing.
            mWriteLock.WaitOne();
                   try
                   {
                       if (Type == NetType.TCPServer)
                       {
                           //向指定IP发送
                           if (AddrWantToSend != null)
                           {
                               Socket target;
                               lock (dic_ClientSocket)
                               if (dic_ClientSocket.TryGetValue(AddrWantToSend.Address.ToString(), out target))
                               {
                                   if (target.Connected)
                                   {
                                       target.Send(buffer, offset, count, SocketFlags.None);
                                       mLog.Debug(string.Format("send date = {0}", BitConverter.ToString(buffer, offset, count)));
                                   }
                               }
                           }
                           else
                           {
                              
                               Boradcast(buffer, offset, count);
                              
                           }
                       }
                       else if (_mSocket != null)
                       {
                           if (_mSocket.Connected)
                           {
                               _mSocket.Send(buffer, offset, count, SocketFlags.None);
                           }
                           else
                           {
                               NotifyCommErr("远程主机关闭了一个现有的连接");
                           }
                       }
                   }
                   catch (SocketException)
                   {
                       NotifyCommErr("远程主机关闭了一个现有的连接");
                   }
                   catch (Exception ex)
                   {
                       mLog.Error(ex.Message);
                   }
                   finally
                   {
                       mWriteLock.ReleaseMutex();
                   }
        }
        /// <summary>
        /// 向连接的所有下位机发送数据
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public void Boradcast(byte[] buffer, int offset, int count)
        {
            // The dictionary stays locked while sending, so accepting or closing clients waits
            // until the broadcast ends. A Send that throws skips the remaining clients and passes
            // the exception to the calling write method.
            lock (dic_ClientSocket)
            {
                foreach (var s in dic_ClientSocket)
                {
                    Socket socketTemp = s.Value;
                    if (socketTemp.Connected)
                    {

                        socketTemp.Send(buffer, offset, count, SocketFlags.None);
                        mLog.Debug(BitConverter.ToString(buffer, offset, count));
                    }
                }
            }
        }

        /// <summary>
        /// 判断是否有连接
        /// </summary>
        /// <returns></returns>
        public override bool IsOpened()
        {
            // Reports the flag, not the socket state: after a successful client connect it stays
            // true through receive errors until Close.
            return Flag_Listen;
        }

        public void NotifyClientConnected(string connectData)
        {
            // The handler runs on the listening thread, before that thread goes back to Accept.
            if (ClientConnected != null)
                ClientConnected(this, connectData);
        }
    }
    #endregion
}
