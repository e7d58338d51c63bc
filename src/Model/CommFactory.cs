/*
 * Builds communication adapters from a descriptor string and keeps one shared static list of live
 * adapters. Create picks the adapter type by the string's prefix but does not register it; callers
 * add and remove adapters with AddComm and DeleteComm, and ClearList closes each listed adapter
 * before emptying the list.
 */
namespace SolteZo.Model
{
    using System;
    using System.Collections.Generic;
    using Language;

    /// <summary>
    /// 通讯的工厂类
    /// </summary>
    internal static class CommFactory
    {
        /// <summary>
        /// 创建端口
        /// </summary>
        /// <param name="strDesc"></param>
        /// <returns></returns>
        public static CommAdapter Create(string strDesc)
        {
            CommAdapter comm = null;

            // Prefixes are tested in order and the whole descriptor is passed on, e.g. "TCP Client
            // ..." builds a TcpAdapter in client mode; a null descriptor throws here, and any
            // other prefix throws the localized error below.
            if (strDesc.StartsWith("COM"))
            {
                comm = new UartAdapter(strDesc);
            }
            else if (strDesc.StartsWith("TCP Server"))
            {
                comm = new TcpAdapter(strDesc, NetType.TCPServer);
            }
            else if (strDesc.StartsWith("TCP Client"))
            {
                comm = new TcpAdapter(strDesc, NetType.TCPClient);
            }
            else if (strDesc.StartsWith("UDP Server"))
            {
                comm = new UdpAdapter(strDesc, NetType.UDPServer);
            }
            else
            {
                throw new Exception(LanguageService.GetString("Communication Information Setting Error!"));
            }
            return comm;
        }

        public static void DeleteComm(CommAdapter comm)
        {
            // List.Remove drops only the first matching entry, so an adapter added twice stays
            // listed once.
            CommAdapterList.Remove(comm);
        }

        public static void AddComm(CommAdapter comm)
        {
            CommAdapterList.Add(comm);
        }

        public static void ClearList()
        {
            // Close removes an opened adapter from the list itself, so the loop runs from the end;
            // what is left is cleared after.
            for(int i = CommAdapterList.Count - 1;i>=0;i--)
            {
                if(CommAdapterList[i]!=null)
                {
                    CommAdapterList[i].Close();
                }
            }
            CommAdapterList.Clear();
        }

        private static readonly List<CommAdapter> CommAdapterList = new List<CommAdapter>();
    }
}
