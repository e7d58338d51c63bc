namespace SolteZo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;

    /// <summary>
    /// Raises change events in the SynchronizationContext that was current when the collection was
    /// built. This lets WPF bindings see changes made from worker threads.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        public int ExceptStarCount
        {
            // Counts items whose ToString is not null. A null item throws NullReferenceException.
            get { return this.Where(collection => collection.ToString() != null).Count(); }
        }

        /// <summary>
        /// Captured at construction. If built where no context exists, this is null, and a change
        /// made from a thread that has one then throws in Send or Post.
        /// </summary>
        private SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        private bool isSend;
        public AsyncObservableCollection(bool issend=false)
            : base()
        {
            isSend=issend;
        }

         /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="list"></param>
        public AsyncObservableCollection(IEnumerable<T> list)
            : base(list)
        {
        }

         /// <summary>
        /// 方法重载
        /// </summary>
        /// <param name="e"></param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Contexts are compared, not threads. Within the same context the event is raised at
            // once.
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                // Execute the CollectionChanged event on the current thread
                RaiseCollectionChanged(e);
            }
            else
            {
                // Send blocks the caller until handlers have run. Post returns at once, so the
                // collection may change again before handlers see this event. The list constructor
                // always uses Post.
                if (isSend)
                {
                    // Raises the CollectionChanged event on the created thread
                    _synchronizationContext.Send(RaiseCollectionChanged, e);
                }
                else
                {
                    // Raises the CollectionChanged event on the created thread
                    _synchronizationContext.Post(RaiseCollectionChanged, e);
                }
            }
        }

        /// <summary>
        /// 推送数据更新时间
        /// </summary>
        /// <param name="param"></param>
        private void RaiseCollectionChanged(object param)
        {
            // We are in the created thread. Raise the event 
            base.OnCollectionChanged((NotifyCollectionChangedEventArgs)param);
        }


        /// <summary>
        /// 重载方法
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Property notices are always posted, even when isSend is set. They can therefore
            // arrive after the matching collection event.
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                // Execute the PropertyChanged event on the current thread
                RaisePropertyChanged(e);
            }
            else
            {
                // Post the PropertyChanged event on the creator thread
                _synchronizationContext.Post(RaisePropertyChanged, e);
            }
        }

        /// <summary>
        /// 推送数据更远事件
        /// </summary>
        /// <param name="param"></param>
        private void RaisePropertyChanged(object param)
        {
            // We are in the creator thread. Raise the event 
            base.OnPropertyChanged((PropertyChangedEventArgs)param);
        }


         /// <summary>
        /// 异步添加集合数据
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void ReplaceItem(int index, T item)
        {
            // Goes through SetItem, so a Replace event is raised and marshalled like any other
            // change.
            base.SetItem(index, item);
        }
    }
}
