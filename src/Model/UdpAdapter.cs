/*
 * Runs UDP communication over every active local IPv4 address, keeping state in static maps shared
 * by all instances. In server mode the constructor binds one broadcast-enabled socket per address.
 * Open starts one receive thread per socket. Each thread records every sender it hears from, with
 * a last-seen time, and raises a comm error for senders that stay silent for more than 30 s. The
 * send methods target the known endpoints whose address equals AddrWantToSend. Broadcast sends
 * through every socket to the broadcast address; BroadcastServer sends to a configured server and
 * inserts each socket's MAC. Close tears everything down.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using log4net.Repository;
using System.Timers;
namespace SolteZo.Model
{
    //UDP说明：UDP的Server和Client均可发送和接收多条通讯，这里默认发送指定目标地址连接进来的第一个，故发送时请确认该上位机已作为Client连接。而接收端则可以接收发送过来的所有Client的信息。 国为UDP发送的机制
    class UdpAdapter : CommAdapter
    {
        /// <summary>
        /// Filled by GetNetInterfaceIPs with each local IPv4 and its MAC as hyphen-separated hex
        /// pairs, such as 0A-1B-2C-3D-4E-5F. BroadcastServer looks up each socket's local address
        /// here.
        /// </summary>
        public static Dictionary<IPAddress, string> Dic_IpAndMac = new Dictionary<IPAddress, string>();//IP地址和其绑定的MAC地址
        /// <summary>
        /// For each bound socket, the remote endpoints heard from and the time each was last heard.
        /// Receive threads add and refresh entries; sends pick their targets here. Code that reads
        /// or changes it locks on this dictionary.
        /// </summary>
        public static Dictionary<Socket, Dictionary<IPEndPoint, DateTime>> Dic_IPAndSocket = new Dictionary<Socket, Dictionary<IPEndPoint, DateTime>>();
        /// <summary>
        /// Holds one receive thread per socket, so Close can abort them.
        /// </summary>
        public static Dictionary<Socket, Thread> Dic_SocketAndThread = new Dictionary<Socket, Thread>();
        /// <summary>
        /// Belongs to each instance and serializes this instance's sends; the map is guarded
        /// separately by its own lock.
        /// </summary>
        protected System.Threading.Mutex mWriteLock = new System.Threading.Mutex();//写锁
        public int BoardCastPort;//广播端口号
        private IPEndPoint ServerAddr;//服务器固定IP和端口
        /// <summary>
        /// Only the address is compared when choosing targets, so every known port at that address
        /// receives the data.
        /// </summary>
        public IPEndPoint AddrWantToSend = null;
        /// <summary>
        /// Set by Open and cleared by Close. It is both the receive loops' condition and the result
        /// of IsOpened.
        /// </summary>
        private bool FlagListen;
        //type can be neighter UDPClient
        public UdpAdapter(String des, NetType type) : base()
        {
            mLog = log4net.LogManager.GetLogger("UdpAdapter");
            // The port comes from the second field, so a description such as "host:6000" binds
            // every socket to port 6000.
            string[] destmp = des.Split(':');
            int portserver = int.Parse(destmp[1]);
            // Also rebuilds Dic_IpAndMac as a side effect.
            List<IPAddress> lstIP = GetNetInterfaceIPs();

            // Only a server creates sockets. For any other type nothing is added here, and Open
            // works on whatever the shared map already holds.
            if (type == NetType.UDPServer)
            {
                foreach (IPAddress LocalIP in lstIP)
                {
                    // One socket per local address, so a machine with two IPv4 addresses gets two
                    // sockets bound to the same port. The Broadcast option is needed for sends to
                    // the broadcast address.
                    Socket _mSokSvr = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    _mSokSvr.Bind(new IPEndPoint(LocalIP, portserver));
                    _mSokSvr.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    // The socket starts with an empty endpoint map, which is filled as datagrams
                    // arrive.
                    Dic_IPAndSocket.Add(_mSokSvr, new Dictionary<IPEndPoint, DateTime>());
                }
            }
            string description;

            // int.Parse throws if the attribute is missing or not numeric, and the exception
            // leaves the constructor.
            description = AppCfgService.GetSecondNode(AppCfgService.GetNode("Comms"), "BoardCast").GetAttribute("Description");//从配置文件里读取广播端口号
            BoardCastPort = int.Parse(description);
            description = AppCfgService.GetSecondNode(AppCfgService.GetNode("Comms"), "ServerUDP").GetAttribute("Description");//从配置文件里读取服务器IP和端口
            destmp = description.Split(':');
            // Expects "address:port". BroadcastServer sends to this endpoint.
            ServerAddr = new IPEndPoint(IPAddress.Parse(destmp[0]), int.Parse(destmp[1]));
        }
        public override bool Open()
        {
            try
            {
                foreach (KeyValuePair<Socket, Dictionary<IPEndPoint, DateTime>> entry in Dic_IPAndSocket)
                {
                    // Background threads, so they do not keep the process alive.
                    Thread receiveThread = new Thread(ReceiveData);//开启一个监听并接收数据的线程
                    receiveThread.IsBackground = true;
                    // A socket that already has a thread makes Add throw. Open then logs the error
                    // and returns false, and threads started earlier in the loop keep running.
                    Dic_SocketAndThread.Add(entry.Key, receiveThread);

                    // Set before Start so that the new thread's loop condition already holds.
                    FlagListen = true;
                    receiveThread.Start(entry.Key);
                }

            }
            catch (Exception ex)
            {
                this.mLog.Error(ex.Message);
                return false;
            }
            return true;
        }

        public override void Close()
        {
            // The map is static, so this closes the sockets of every UdpAdapter, not just this
            // one.
            lock (Dic_IPAndSocket)
            {
                foreach (KeyValuePair<Socket, Dictionary<IPEndPoint, DateTime>> entry in Dic_IPAndSocket)
                {
                    entry.Key.Close();
                }
                Dic_IPAndSocket.Clear();
            }
            lock (Dic_SocketAndThread)
            {
                foreach (KeyValuePair<Socket, Thread> entry in Dic_SocketAndThread)
                {
                    // Sockets are closed first. A ReceiveFrom blocked on a closed socket ends with
                    // an exception, and the threads are then aborted.
                    entry.Value.Abort();
                }
                Dic_SocketAndThread.Clear();
            }
            CommFactory.DeleteComm(this);
            // After this, IsOpened returns false and any receive loop still running exits at its
            // next check.
            FlagListen = false;
        }

        public override bool IsOpened()
        {
            return FlagListen;
        }

        public override void WriteData(String text)
        {

            mWriteLock.WaitOne();
            // The mutex is released even when SendTo throws; the map is read under the lock the
            // receive threads take when they add to it.
            try
            {
                // Nothing is sent if no target is set or the target has never been heard from. For
                // each socket, every endpoint at the target's address gets a copy; a target heard
                // on ports 5000 and 5001 receives two datagrams.
                if (AddrWantToSend != null)
                {
                    lock (Dic_IPAndSocket)
                    foreach (KeyValuePair<Socket, Dictionary<IPEndPoint, DateTime>> entry in Dic_IPAndSocket)
                    {
                        foreach (KeyValuePair<IPEndPoint, DateTime> innerentry in entry.Value)
                        {
                            if (innerentry.Key.Address.Equals(AddrWantToSend.Address))//找到想要发送的目标地址              
                            {
                                // The text is encoded as UTF-8 for each matching endpoint.
                                byte[] packet = Encoding.UTF8.GetBytes(text);
                                entry.Key.SendTo(packet, innerentry.Key);
                            }
                        }
                    }

                }
            }
            finally
            {
                mWriteLock.ReleaseMutex();
            }
        }
        public override void WriteLine(String text)
        {

            mWriteLock.WaitOne();
            try
            {
                // Chooses targets with the same rule as WriteData(String).
                if (AddrWantToSend != null)
                {
                    lock (Dic_IPAndSocket)
                    foreach (KeyValuePair<Socket, Dictionary<IPEndPoint, DateTime>> entry in Dic_IPAndSocket)
                    {
                        foreach (KeyValuePair<IPEndPoint, DateTime> innerentry in entry.Value)
                        {
                            if (innerentry.Key.Address.Equals(AddrWantToSend.Address))//找到想要发送的目标地址
                            {
                                // Each matching endpoint gets the text with one newline.
                                byte[] packet = Encoding.UTF8.GetBytes(text + "\n");
                                entry.Key.SendTo(packet, innerentry.Key);
                            }
                        }
                    }
                }
            }
            finally
            {
                mWriteLock.ReleaseMutex();
            }
        }

        public override void WriteData(byte[] buffer, int offset, int count)
        {
            mWriteLock.WaitOne();
            try
            {
                if (AddrWantToSend != null)
                {
                    lock (Dic_IPAndSocket)
                    foreach (KeyValuePair<Socket, Dictionary<IPEndPoint, DateTime>> entry in Dic_IPAndSocket)
                    {
                        foreach (KeyValuePair<IPEndPoint, DateTime> innerentry in entry.Value)
                        {
                            if (innerentry.Key.Address.Equals(AddrWantToSend.Address))//找到想要发送的目标地址
                            {
                                // Sends only the count bytes starting at offset, once per matching
                                // endpoint.
                                entry.Key.SendTo(buffer, offset, count, SocketFlags.None, innerentry.Key);
                            }
                        }
                    }
                }
            }
            finally
            {
                mWriteLock.ReleaseMutex();
            }
        }
        //发送到广播地址
        public override void Broadcast(String buffer)
        {
            // No target is needed. Each socket sends one datagram to the broadcast address on
            // BoardCastPort, so two local addresses give two broadcasts.
            mWriteLock.WaitOne();
            lock (Dic_IPAndSocket)
            {
                foreach (KeyValuePair<Socket, Dictionary<IPEndPoint, DateTime>> entry in Dic_IPAndSocket)
                {
                    try
                    {
                        entry.Key.SendTo(Encoding.UTF8.GetBytes(buffer), new IPEndPoint(IPAddress.Broadcast, BoardCastPort));//发送到所有人
                    }
                    catch (Exception err)
                    {
                        // A failure on one socket is logged and the loop moves on, so the other
                        // sockets still send.
                        this.mLog.Error(err.Message);
                    }
                }
            }


            mWriteLock.ReleaseMutex();
        }
        public void BroadcastServer(string buffer)
        {
            // Sends the text through every socket to ServerAddr, with the sending socket's own MAC
            // inserted.
            mWriteLock.WaitOne();
            lock (Dic_IPAndSocket)
            {
                foreach (KeyValuePair<Socket, Dictionary<IPEndPoint, DateTime>> entry in Dic_IPAndSocket)
                {
                    try
                    {
                        // Every space becomes the MAC surrounded by spaces; for example, "GET
                        // INFO" becomes "GET 0A-1B-2C-3D-4E-5F INFO", and text without spaces is
                        // sent as it is. An address missing from Dic_IpAndMac makes the lookup
                        // throw, which is logged and skips that socket.
                        string para = buffer.Replace(" ", " " + Dic_IpAndMac[(entry.Key.LocalEndPoint as IPEndPoint).Address] + " ");
                        entry.Key.SendTo(Encoding.UTF8.GetBytes(para), ServerAddr);
                    }
                    catch (Exception err)
                    {
                        this.mLog.Error(err.Message);
                    }
                }
            }

            mWriteLock.ReleaseMutex();
        }
        //接收广播消息的线程
        private void ReceiveData(object sokConnectionparn)//接收数据的线程
        {
            // The socket that Open passed to Thread.Start.
            Socket socketBoardCast = sokConnectionparn as Socket;//从参数中得到socket
            string addastr = "";

            EndPoint ep = new IPEndPoint(IPAddress.None, 0);//通过ep检查发送方是否在套接字连接
            Task task = null;
            while (FlagListen)
            {
                try
                {
                    IsReceiving = true;
                    // ReceiveFrom blocks, so it runs in a task to let WaitAny bound the wait at
                    // 30000 ms. A task that timed out keeps blocking and is waited on again in the
                    // next pass; a new one starts only after it has completed.
                    if (task == null || task.IsCompleted)
                    {
                        // ReceiveFrom replaces ep with the sender's endpoint. Both the task and
                        // the code after WaitAny read this shared variable.
                        ep = new IPEndPoint(IPAddress.Parse("192.168.0.10"), 8888);
                        task = TaskEx.Run(() =>
                        {
                            // Each receive takes at most 256 bytes into a new buffer.
                            byte[] data = new byte[256];
                            Int32 recv = socketBoardCast.ReceiveFrom(data, ref ep);
                            // Listeners get the data on the task's thread before the sender is
                            // recorded in the map.
                            NotifyDataRcv(data, recv);
                            lock (Dic_IPAndSocket)
                            {
                                // The check searches every socket's map, and a new sender is added
                                // with the current time.
                                if (!IsDicContainIp(ep as IPEndPoint))
                                    Dic_IPAndSocket[socketBoardCast].Add(ep as IPEndPoint, DateTime.Now);

                                addastr = (ep as IPEndPoint).Address.ToString();
                            }
                        });
                    }
                    // WaitAny returns 1 when the 30 s delay finishes first, meaning no datagram
                    // arrived on this socket in that time.
                    if (Task.WaitAny(new Task[] { task, TaskEx.Delay(30000) }) == 1)
                    {
                        lock (Dic_IPAndSocket)
                        foreach (KeyValuePair<IPEndPoint, DateTime> entry in Dic_IPAndSocket[socketBoardCast])
                        {
                            // When a connected IP is set, each entry's last-seen time is written
                            // to the trace output, together with that IP.
                            if (App.gConnecttedIp != null)
                                Trace.WriteLine(DateTime.Now.ToString() + "-" + entry.Value.ToString() + "ip=" + App.gConnecttedIp.ToString());
                            // For example, an entry last heard 31 s ago exceeds 30 s and raises
                            // "<address> UDP Disconnect", unless it is App.gConnecttedIp. The
                            // entry stays in the map, so the error is raised again on later passes
                            // unless RemoveIpFromDic drops it.
                            if (DateTime.Now.Subtract(entry.Value) > new TimeSpan(0, 0, 30))
                            {
                                if (!entry.Key.Address.Equals(App.gConnecttedIp))
                                    NotifyCommErr(entry.Key.Address.ToString() + " UDP Disconnect");
                            }
                        }
                        IsReceiving = false;
                        // The receive task is still pending, so the next pass starts no new task
                        // and waits on it again.
                        continue;
                    }
                    // Refreshes the sender's last-seen time, so an endpoint that keeps sending
                    // never passes the 30 s check. The map is changed and read under its lock.
                    lock (Dic_IPAndSocket)
                    Dic_IPAndSocket[socketBoardCast][ep as IPEndPoint] = DateTime.Now;
                    // After the refresh, the same staleness check runs for every endpoint on this
                    // socket.
                    lock (Dic_IPAndSocket)
                    foreach (KeyValuePair<IPEndPoint, DateTime> entry in Dic_IPAndSocket[socketBoardCast])
                    {
                        if (App.gConnecttedIp != null)
                            Trace.WriteLine(DateTime.Now.ToString() + "-" + entry.Value.ToString() + "ip=" + App.gConnecttedIp.ToString());
                        if (DateTime.Now.Subtract(entry.Value) > new TimeSpan(0, 0, 30))
                        {
                            if (!entry.Key.Address.Equals(App.gConnecttedIp))
                                NotifyCommErr(entry.Key.Address.ToString() + " UDP Disconnect");
                        }
                    }
                    IsReceiving = false;
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop goes on; it ends only when FlagListen is
                    // cleared.
                    this.mLog.Error(ex.Message);
                }
            }
        }
        /// <summary>
        /// Searches every socket's map. IPEndPoint equality compares both address and port, so the
        /// same address on another port counts as a new endpoint.
        /// </summary>
        public static bool IsDicContainIp(IPEndPoint ipend)
        {
            foreach (var value in Dic_IPAndSocket.Values)
            {
                if (value.ContainsKey(ipend))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Removes the endpoint from every socket's map. The next datagram from it adds it back
        /// with a fresh time.
        /// </summary>
        public static void RemoveIpFromDic(IPEndPoint ipend)
        {
            foreach (var value in Dic_IPAndSocket.Values)
            {
                if (value.ContainsKey(ipend))
                {
                    value.Remove(ipend);
                }
            }
        }
        //获取本机所有有效的IP
        private List<IPAddress> GetNetInterfaceIPs()
        {
            // Cleared first, so the map holds only the interfaces found by this call.
            Dic_IpAndMac.Clear();
            List<IPAddress> lstIP = new List<IPAddress>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Takes only interfaces that are up and not loopback, and from them only IPv4
                // unicast addresses.
                if (networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    IPInterfaceProperties p = networkInterface.GetIPProperties();
                    UnicastIPAddressInformationCollection ipUniCollection = p.UnicastAddresses;
                    foreach (UnicastIPAddressInformation i in ipUniCollection)
                    {
                        if (i.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            lstIP.Add(i.Address);
                            // BitConverter.ToString formats the MAC bytes as hex pairs joined by
                            // hyphens.
                            Dic_IpAndMac.Add(i.Address, BitConverter.ToString(networkInterface.GetPhysicalAddress().GetAddressBytes(), 0));
                        }
                    }
                }
            }
            return lstIP;
        }
    }
}
