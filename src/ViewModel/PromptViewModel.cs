/*
 * Drives an animated waiting prompt. A timer firing every 500 ms steps Dynamic through one to six
 * dots and back to one, while LaserConnectText holds the message passed to the constructor, such
 * as the "Updating" text ReadFaultInfo shows. Setting IsPromptBoxHide to Hidden stops the
 * animation, and any other visibility restarts it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;

using System.Timers;
namespace SolteZo.ViewModel
{
    class PromptViewModel : INotifyPropertyChanged
    {
        private int index = 0;
        private System.Timers.Timer mDynamicTimer;

        private string _dynamic;
        public string Dynamic
        {
            get
            {
                return _dynamic;
            }

            set
            {
                if (value != _dynamic)
                {
                    _dynamic = value;
                    OnPropertyChanged("Dynamic");
                }
            }
        }

        private Visibility isPromptBoxHide;
        public Visibility IsPromptBoxHide
        {
            get
            {
                return isPromptBoxHide;
            }

            set
            {
                if (value != isPromptBoxHide)
                {
                    isPromptBoxHide = value;
                    // The timer is stopped or started before the change is announced, so bound
                    // views see the new visibility with the animation already in that state.
                    StartStopDynamicTimer(IsPromptBoxHide == Visibility.Hidden);
                    OnPropertyChanged("IsPromptBoxHide");
                }
            }
        }

        private string laserConnectText;

        public string LaserConnectText
        {
            get { return laserConnectText; }
            set
            {
                if (laserConnectText != value)
                {
                    laserConnectText = value;
                    OnPropertyChanged("LaserConnectText");
                }
            }
        }
        /// <summary>
        /// 点赋值
        /// </summary>
        string[] dynamicPot = new string[6];
        /// <summary>
        /// 构造函数
        /// </summary>
        public PromptViewModel(string str = "")
        {
            // Set on the field, so this Hidden start does not stop the timer; the animation runs
            // from construction until IsPromptBoxHide changes.
            isPromptBoxHide = Visibility.Hidden;
            laserConnectText = str;
            dynamicPot[0] = ".";
            // Each entry has one more dot than the one before: entry 0 is "." and entry 5 has six
            // dots.
            for (var i = 1; i < 6; i++)
            {
                dynamicPot[i] = dynamicPot[i - 1] + ".";
            }
            mDynamicTimer = new System.Timers.Timer();
            mDynamicTimer.Interval = 500;
            mDynamicTimer.Elapsed += mDynamicTimer_Elapsed;
            mDynamicTimer.Start();

        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread when no synchronizing object
        /// is set. Index 5 shows six dots, then index wraps to 0.
        /// </summary>
        void mDynamicTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dynamic = dynamicPot[index++];
            if (index == 6)
                index = 0;
        }

        /// <summary>
        /// 动态管理
        /// </summary>
        /// <param name="isstop">是否暂停</param>
        public void StartStopDynamicTimer(bool isstop)
        {
            if(isstop)
            {
                mDynamicTimer.Stop();
            }
            else
            {
                mDynamicTimer.Start();
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
