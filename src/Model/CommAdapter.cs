namespace SolteZo.Model
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using log4net;
    using Language;

    /// <summary>
    /// 定义一个通讯抽象基类
    /// </summary>
    internal abstract class CommAdapter
    {
        /// <summary>
        /// 日志库日志
        /// </summary>
        protected ILog mLog;

        /// <summary>
        /// 开启通讯的抽象函数
        /// </summary>
        /// <returns></returns>
        public abstract bool Open();

        /// <summary>
        /// 关闭通讯的抽象函数
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// 是否已经开启
        /// </summary>
        /// <returns></returns>
        public abstract bool IsOpened();

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="text"></param>
        public abstract void WriteData(string text);

        /// <summary>
        /// 发送数据到远端并添加NewLine
        /// </summary>
        /// <param name="text"></param>
        public abstract void WriteLine(string text);

        /// <summary>
        /// 发送数据至远端
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public abstract void WriteData(byte[] buffer, int offset, int count);

        /// <summary>
        /// 广播到本机
        /// </summary>
        /// <param name="buffer">数据</param>
        public virtual void Broadcast(string buffer)
        {
            
        }
        
        /// <summary>
        /// 委托的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        /// <param name="count"></param>
        public delegate void DataReceivedEventHandler(CommAdapter sender, byte[] data, int count);
        /// <summary>
        /// 定义一个事件，用于响应数据处理
        /// </summary>
        public event DataReceivedEventHandler DataReceived;

        /// <summary>
        /// 响应数据的返回
        /// </summary>
        /// <param name="data"></param>
        /// <param name="count"></param>
        public void NotifyDataRcv(byte[] data, int count)
        {
            // Handlers run synchronously on whatever thread calls this, usually the adapter's
            // receive thread.
            if (DataReceived != null)
            {
                DataReceived(this, data, count);
            }
        }

        public delegate void CommAdapterErrorHandler(CommAdapter sender, string errInfo);
        public event CommAdapterErrorHandler CommAdapterError;

        /// <summary>
        /// Error handlers run synchronously on the caller's thread. With none attached the message
        /// is dropped.
        /// </summary>
        public void NotifyCommErr(string errInfo)
        {
            if (CommAdapterError != null)
            {
                CommAdapterError(this, errInfo);
            }
        }

        /// <summary>
        /// Only derived adapters set this. WaitForDataReceiveStop depends on it returning to false.
        /// </summary>
        public bool IsReceiving
        {
            get;
            protected set;
        }

        /// <summary>
        /// 确定数据是否停止处理的异步方法
        /// </summary>
        /// <returns></returns>
        public async Task WaitForDataReceiveStop()
        {
            // Polls every 50 ms with no timeout. The task never completes while IsReceiving stays
            // true. TaskEx comes from Microsoft.Bcl.Async on .NET 4.0.
            while (IsReceiving)
            {
                await TaskEx.Delay(50);
            }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        protected CommAdapter()
        {

        }
    }
}
