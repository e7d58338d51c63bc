/*
 * Drives a password-entry window: it shows the time, sequence number and software version reported
 * by the other end of the link, sends the typed main or sub password and reacts to the replies.
 * The constructor subscribes to the protocol's ProtocolGetEvent; GetPassword sends a WPWD or WKEY
 * command through ProtocolManager, and replies arrive in MProtocol_ProtocolGetEvent, which updates
 * the bound error properties or accepts the window. The handler is removed on an accepted password
 * or by Close, and "CloseWindow" is raised through PropertyChanged at those points.
 * TimeNumberFormatConverter turns date and time values into display text for bindings.
 */
namespace SolteZo.ViewModel
{
    using log4net;
    using Model;
    using Language;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;
    using SolteZo.Theme;
    using SolteZo.View;
    using System.Windows.Threading;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    /// <summary>
    /// 输入密码界面的ViewModel
    /// </summary>
    class SetSecretWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 通讯
        /// </summary>
        ProtocolManager mProtocolManager;

        /// <summary>
        /// 初始化的窗体
        /// </summary>
        public SetSecretWindow mWindow;

        /// <summary>
        /// 绝对时间
        /// </summary>
        string absoluteTime;
        /// <summary>
        /// 绝对时间Getter/Setter
        /// </summary>
        public string AbsoluteTime
        {
            get { return absoluteTime; }
            set
            {
                // Each setter here raises PropertyChanged only when the value actually changes,
                // naming the property as a string, so renaming a property means changing that
                // string too.
                if (value != absoluteTime)
                {
                    absoluteTime = value;
                    OnPropertyChanged("AbsoluteTime");
                }
            }
        }

        /// <summary>
        /// 产品编号
        /// </summary>
        string squenceNum;
        /// <summary>
        /// 产品编号Getter/Setter
        /// </summary>
        public string SquenceNum
        {
            get { return squenceNum; }
            set
            {
                if (value != squenceNum)
                {
                    squenceNum = value;
                    OnPropertyChanged("SquenceNum");
                }
            }
        }

        /// <summary>
        /// 软件版本
        /// </summary>
        string softVersion;
        /// <summary>
        /// 软件版本Getter/Setter
        /// </summary>
        public string SoftVersion
        {
            get { return softVersion; }
            set
            {
                if (value != softVersion)
                {
                    softVersion = value;
                    OnPropertyChanged("SoftVersion");
                }
            }
        }

        /// <summary>
        /// 密码框颜色
        /// </summary>
        Brush passswordBoardBrush;
        /// <summary>
        /// 密码框颜色Getter/Setter
        /// </summary>
        public Brush PassswordBoardBrush
        {
            get { return passswordBoardBrush; }
            set
            {
                if (value != passswordBoardBrush)
                {
                    passswordBoardBrush = value;
                    OnPropertyChanged("PassswordBoardBrush");
                }
            }
        }

        /// <summary>
        /// 错误信息的可视性
        /// </summary>
        Visibility isTipsVisible;
        /// <summary>
        /// 错误信息的可视性Getter/Setter
        /// </summary>
        public Visibility IsTipsVisible
        {
            get { return isTipsVisible; }
            set
            {
                if (value != isTipsVisible)
                {
                    isTipsVisible = value;
                    OnPropertyChanged("IsTipsVisible");
                }
            }
        }

        /// <summary>
        /// 密码
        /// </summary>
        string password;
        /// <summary>
        /// 密码Getter/Setter
        /// </summary>
        public string Password
        {
            get { return password; }
            set
            {
                if (value != password)
                {
                    password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// 报错信息
        /// </summary>
        string errorTip;
        /// <summary>
        /// 报错信息Getter/Setter
        /// </summary>
        public string ErrorTip
        {
            get { return errorTip; }
            set
            {
                if (value != errorTip)
                {
                    errorTip = value;
                    OnPropertyChanged("ErrorTip");
                }
            }
        }

        string hintContent;

        public string HintContent
        {
            get { return hintContent; }
            set
            {
                if (value != hintContent)
                {
                    hintContent = value;
                    OnPropertyChanged("HintContent");
                }
            }
        }

        /// <summary>
        /// 主密码是否永久有效
        /// </summary>
        public bool isMainSecretForever = false;
        /// <summary>
        /// 是否为从密码
        /// </summary>
        bool IsSubSecret;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="manager">通讯协议类</param>
        /// <param name="squenceNum">设备虚拟ID</param>
        /// <param name="time">绝对时间</param>
        /// <param name="remainday">剩余天数</param>
        /// <param name="softversion">软件版本号</param>
        /// <param name="isSubSecret">是否为子密码</param>
        public SetSecretWindowViewModel(ProtocolManager manager, string squenceNum, string time, string remainday, string softversion, bool isSubSecret)
        {
            // absoluteTime and isTipsVisible are set on the fields, skipping notification, which
            // can have no listener while the constructor runs.
            absoluteTime = time;
            SquenceNum = squenceNum;
            SoftVersion = softversion;
            IsSubSecret = isSubSecret;
            this.mProtocolManager = manager;
            isTipsVisible = Visibility.Hidden;
            PassswordBoardBrush = Brushes.Black;
            string remainTime = string.Empty;
            // The day count is the first run of digits in remainday, e.g. "15 days" gives "15"; a
            // value containing ':' or holding no digits leaves it empty, and "0" is used instead.
            if (!remainday.Contains(":"))
            {
                remainTime = Regex.Match(remainday, @"[0-9]+").Value;
            }
            if (!string.IsNullOrEmpty(remainTime))
            {
                // The localized text gets the day count and the Integrator or Manufacturers label
                // as format arguments, chosen by isSubSecret.
                hintContent = string.Format(SolteZo.Language.LanguageService.GetString("The password has expired. Please contact the manufacturer to purchase the password!"), remainTime, isSubSecret ? SolteZo.Language.LanguageService.GetString("Integrator") : SolteZo.Language.LanguageService.GetString("Manufacturers"));
            }
            else
            {
                hintContent = string.Format(SolteZo.Language.LanguageService.GetString("The password has expired. Please contact the manufacturer to purchase the password!"), "0", isSubSecret ? SolteZo.Language.LanguageService.GetString("Integrator") : SolteZo.Language.LanguageService.GetString("Manufacturers"));
            }

            // Every path that ends the window must remove this subscription, as the success
            // branches and Close do, or later replies keep reaching this handler.
            mProtocolManager.mProtocol.ProtocolGetEvent += MProtocol_ProtocolGetEvent;
        }

        /// <summary>
        /// 通讯协议的读取事件
        /// </summary>
        /// <param name="obj"></param>
        void MProtocol_ProtocolGetEvent(ProtocolItem obj)
        {
            // Runs on whatever thread raises ProtocolGetEvent. Replies are matched by parameter
            // name: WPWD and WKEY by substring, RATIME exactly; other parameters are ignored.
            if (obj.para.Contains("WPWD"))
            {
                if (obj.value.Equals("OK"))
                {
                    // The success work runs on a pool task so the raising thread returns at once;
                    // the inner task blocks on Dispatcher.Invoke so Accept runs on the UI thread,
                    // and mWindow must be set before the reply arrives.
                    TaskEx.Run(() =>
                    {
                        IsTipsVisible = Visibility.Hidden;
                        mProtocolManager.mProtocol.ProtocolGetEvent -= MProtocol_ProtocolGetEvent;
                        TaskEx.Run(() =>
                        {
                            mWindow.Dispatcher.Invoke(new Action(() =>
                            {
                                mWindow.Accept();
                            }));
                        });
                        OnPropertyChanged("CloseWindow");
                        AsyncAction.ShowMessageNoWait(LanguageService.GetString("Password Tips"));
                    });

                }
                else if (obj.value.Equals("E0"))
                {
                    // A WPWD reply of E0 marks the box red and shows the error; any value other
                    // than OK or E0 changes nothing.
                    PassswordBoardBrush = Brushes.Red;
                    ErrorTip = LanguageService.GetString("Password is Error");
                    IsTipsVisible = Visibility.Visible;
                }
            }
            else if (obj.para.Equals("RATIME"))
            {
                // Exactly six space-separated numbers are needed, each 0 to 255 or Convert.ToByte
                // throws; e.g. "5 3 7 9 4 2" becomes "05/3/7 09:04:02". Other field counts leave
                // AbsoluteTime as it was.
                string[] timecell = obj.value.Split(' ');
                if (timecell.Length == 6)
                    AbsoluteTime =
                                    string.Format("{0:D2}/{1:D}/{2:D} {3:D2}:{4:D2}:{5:D2}", Convert.ToByte(timecell[0]), Convert.ToByte(timecell[1]),
                                                  Convert.ToByte(timecell[2]), Convert.ToByte(timecell[3]), Convert.ToByte(timecell[4]),
                                                  Convert.ToByte(timecell[5]));
            }
            else if (obj.para.Contains("WKEY"))
            {
                if (obj.value.Equals("OK"))
                {
                    IsTipsVisible = Visibility.Hidden;
                    // The UI thread may be waiting for this reply, so the close is handed to it.
                    mWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        mWindow.Accept();
                    }));
                    // Listeners receive "Open SubSecret" through PropertyChanged before the window
                    // is signalled closed.
                    OnPropertyChanged("Open SubSecret");
                    mProtocolManager.mProtocol.ProtocolGetEvent -= MProtocol_ProtocolGetEvent;
                    OnPropertyChanged("CloseWindow");
                }
                else
                {
                    // Any WKEY reply other than OK is an error; the text depends on
                    // isMainSecretForever, a public field left false unless another caller sets
                    // it.
                    if (!isMainSecretForever)
                    {
                        ErrorTip = LanguageService.GetString("Sub secret must begin after Main secret forever");
                    }
                    else
                    {
                        ErrorTip = LanguageService.GetString("Password is Error");
                    }
                    PassswordBoardBrush = Brushes.Red;
                    IsTipsVisible = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 发送输入的密码
        /// </summary>
        public void GetPassword()
        {
            // A null password only marks the box red and shows the tip, keeping whatever ErrorTip
            // already holds; an empty string is not null and is sent.
            if (password != null)
            {
                // A main password is sent only below 14 characters, so a longer one sends nothing
                // and shows nothing; a sub password is sent at any length. Both commands end in CR
                // LF.
                if (password.Length < 14 && !IsSubSecret)
                {//输入主密码时
                    mProtocolManager.SendCommand("WPWD " + password + "\r\n");
                }
                else if (IsSubSecret)
                {//输入从密码时
                    mProtocolManager.SendCommand("WKEY " + password + "\r\n");
                }
            }
            else
            {
                PassswordBoardBrush = Brushes.Red;
                IsTipsVisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// 属性更改时触发的事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性更改的通知事件
        /// </summary>
        /// <param name="propertyName">产生变更的属性</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied first so an unsubscribe between the check and the call cannot
            // leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 关闭本窗口
        /// </summary>
        public void Close()
        {
            // The reply handler is removed before signalling, so no late reply can act on a
            // closing window.
            mProtocolManager.mProtocol.ProtocolGetEvent -= MProtocol_ProtocolGetEvent;
            OnPropertyChanged("CloseWindow");
        }
    }

    /// <summary>
    /// Formats a nullable DateTime or a TimeSpan for display; any other value, null included,
    /// becomes an empty string.
    /// </summary>
    class TimeNumberFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = "";
            // A boxed DateTime matches this test and null does not, so v is never null here.
            if (value is DateTime?)
            {//日期类型的数据
                DateTime? v = value as DateTime?;
                if (v != null)
                {
                    if (parameter == null)
                        str = string.Format("{0:D2}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", v.Value.Year, v.Value.Month, v.Value.Day, v.Value.Hour, v.Value.Minute, v.Value.Second);
                    else
                    {
                        // A parameter is used as a numeric format for hour, minute and second and
                        // the date is dropped, e.g. 9:05:03 with "00" gives "09 : 05 : 03".
                        str = v.Value.Hour.ToString(parameter.ToString());
                        str += " : ";
                        str += v.Value.Minute.ToString(parameter.ToString());
                        str += " : ";
                        str += v.Value.Second.ToString(parameter.ToString());
                    }
                }
            }
            else if (value is TimeSpan)
            {//时间类型
                TimeSpan v = (TimeSpan)value;
                // Only the hours part is shown, so whole days are lost: 1 day 2 hours gives "02 :
                // 00 : 00".
                if (parameter == null)
                    str = string.Format("{0:D2} : {1:D2} : {2:D2}", v.Hours, v.Minutes, v.Seconds);
                else
                {
                    str = v.Hours.ToString(parameter.ToString());
                    str += " : ";
                    str += v.Minutes.ToString(parameter.ToString());
                    str += " : ";
                    str += v.Seconds.ToString(parameter.ToString());
                }
            }
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only conversion toward the view is supported.
            throw new NotSupportedException();
        }
    }
}
