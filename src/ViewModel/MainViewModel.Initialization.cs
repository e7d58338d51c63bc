/*
 * Holds the main window's bindable laser state (versions, alarms, channel selections, status text)
 * and the start-up and serial-link logic that fills it. The constructor reads language, theme,
 * device style and timing periods from the application configuration, builds fixed-size
 * collections and menu commands, subscribes to the language and theme services, and starts a
 * one-second UI timer. InitialUartComm checks the firmware version, then OpenUart creates the
 * adapter and protocol manager, and ConnectLaser and GetStyle run on background tasks.
 * Comm_CommAdapterError and BroadcastTimer_Elapsed handle lost links and failed discovery.
 * PromptAbout is the single place that pairs the prompt box's visibility with the two connection
 * buttons' enabled state.
 */
using SolteZo.Language;
using SolteZo.Model;
using SolteZo.Theme;
using SolteZo.View;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace SolteZo.ViewModel
{
    partial class MainViewModel : INotifyPropertyChanged, IValidationExceptionHandler
    {
        #region 属性定义

        public bool gIsSendCommand = true;

        /// <summary>
        /// 软件版本
        /// </summary>
        public string SoftVersion
        {
            get
            {
                return softVersion;
            }
            set
            {
                // Each setter in this region changes its field and raises PropertyChanged only
                // when the new value differs, so assigning the same value again causes no UI
                // refresh. Here any change also sets IsFlowMeterNewPro and IsAfterSalesShow to
                // true; InitialUartComm reads IsFlowMeterNewPro to choose its firmware threshold.
                if (value != softVersion)
                {
                    softVersion = value;
                    IsFlowMeterNewPro = true;
                    IsAfterSalesShow = true;
                    OnPropertyChanged("SoftVersion");
                }
            }
        }

        /// <summary>
        /// FPGA版本
        /// </summary>
        public string FPGAVersion
        {
            get
            {
                return fpgaVersion;
            }
            set
            {
                if (value != fpgaVersion)
                {
                    fpgaVersion = value;
                    OnPropertyChanged("FPGAVersion");
                }
            }
        }

        /// <summary>
        /// 副软件版本
        /// </summary>
        public string SubSoftVersion
        {
            get 
            {
                return subSoftVersion;
            }
            set
            {
                if (value != subSoftVersion)
                {
                    subSoftVersion = value;
                    OnPropertyChanged("SubSoftVersion");
                }
            }
        }

        /// <summary>
        /// 副FPGA版本
        /// </summary>
        public string SubFPGAVersion
        {
            get
            {
                return subFPGAVersion;
            }
            set
            {
                if (value != subFPGAVersion)
                {
                    subFPGAVersion = value;
                    OnPropertyChanged("SubFPGAVersion");
                }
            }
        }

        /// <summary>
        /// 计算机软件版本
        /// </summary>
        public string ComputerVersion
        {
            get
            {
                return computerVersion;
            }
            set
            {
                if (value != computerVersion)
                {
                    computerVersion = value;
                    OnPropertyChanged("ComputerVersion");
                }
            }
        }

        /// <summary>
        /// 电流源
        /// </summary>
        public AsyncObservableCollection<String> Currents { get; set; }

        /// <summary>
        /// 是否电流屏蔽
        /// </summary>
        public bool IsCurrentShield
        {
            get
            {
                return isCurrentShield;
            }
            set
            {
                if(isCurrentShield != value)
                {
                    isCurrentShield = value;
                    OnPropertyChanged("IsCurrentShield");
                }
            }
        }

        /// <summary>
        /// PD值源合集
        /// </summary>
        public AsyncObservableCollection<String> PDValues { get; set; }

        /// <summary>
        /// PD报警屏蔽合集
        /// </summary>
        public AsyncObservableCollection<bool> IsPDAlarmShields { get; set; }

        /// <summary>
        /// T值源合集
        /// </summary>
        public AsyncObservableCollection<String> TValues { get; set; }

        /// <summary>
        /// T报警屏蔽合集
        /// </summary>
        public AsyncObservableCollection<bool> IsTAlarmShields { get; set; }

        /// <summary>
        /// 是否水冷报警
        /// </summary>
        public bool IsWaterColdAlarm
        {
            get
            {
                return isWaterColdAlarm;
            }
            set
            {
                if(isWaterColdAlarm != value)
                {
                    isWaterColdAlarm = value;
                    OnPropertyChanged("IsWaterColdAlarm");
                }
            }
        }

        /// <summary>
        /// 是否QBH报警
        /// </summary>
        public bool IsQBHAlarm
        {
            get
            {
                return isQBHAlarm;
            }
            set
            {
                if(isQBHAlarm != value)
                {
                    isQBHAlarm = value;
                    OnPropertyChanged("IsQBHAlarm");
                }
            }
        }

        /// <summary>
        /// 是否电压报警
        /// </summary>
        public bool IsVoltageAlarm
        {
            get
            {
                return isVoltageAlarm;
            }
            set
            {
                if(isVoltageAlarm != value)
                {
                    isVoltageAlarm = value;
                    OnPropertyChanged("IsVoltageAlarm");
                }
            }
        }

        /// <summary>
        /// 报警Code
        /// </summary>
        public string AlarmCode
        {
            get
            {
                return alarmCode;
            }
            set
            {
                if(alarmCode != value)
                {
                    alarmCode = value;
                    OnPropertyChanged("AlarmCode");
                }
            }
        }

        #region 激光器属性

        /// <summary>
        /// 故障输出是否开
        /// </summary>
        public bool IsFaultOutputOpen
        {
            get
            {
                return isFaultOutputOpen;
            }

            set
            {
                if (isFaultOutputOpen != value)
                {
                    isFaultOutputOpen = value;
                    OnPropertyChanged("IsFaultOutputOpen");
                }
            }
        }

        /// <summary>
        /// 主加工头
        /// </summary>
        public MainModular MainModulars { get; set; }

        /// <summary>
        /// 副枪
        /// </summary>
        public AsyncObservableCollection<SubModular> SubModulars { get; set; }
        #endregion

        /// <summary>
        /// 激光器面板是否能
        /// </summary>
        public Boolean IsEnable
        {
            get { return isEnable; }
            set
            {
                if (isEnable != value)
                {
                    isEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }

        /// <summary>
        /// 湿度温度是否可见
        /// </summary>
        public Boolean IsTemHumiVisible
        {
            get
            {
                return isTemHumiVisible;
            }
            set
            {
                if (isTemHumiVisible != value)
                {
                    isTemHumiVisible = value;
                    OnPropertyChanged("IsTemHumiVisible");
                }
            }
        }

        /// <summary>
        /// 红光板是否有效
        /// </summary>
        public bool IsRedLightVisibility
        {
            get
            {
                return isRedLightVisibility;
            }
            set
            {
                if (isRedLightVisibility != value)
                {
                    isRedLightVisibility = value;
                    OnPropertyChanged("IsRedLightVisibility");
                }
            }
        }
        #endregion

        #region MOD通道选择

        /// <summary>
        /// 模块通道是否可见
        /// </summary>

        public System.Collections.ObjectModel.ObservableCollection<Boolean> IsMod_Visibility { get; set; }

        /// <summary>
        /// 模块通道是否打勾
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Boolean> IsMod_Checked { get; set; }

        /// <summary>
        /// 模块通道框背景颜色
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Brush> BackgroundColor { get; set; }

        /// <summary>
        /// 红光通道是否打勾
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Boolean> IsRedLight_Checked { get; set; }

        /// <summary>
        /// 红光通道框颜色
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Brush> RedLightBackgroundColor { get; set; }

        #endregion

        #region 故障诊断
        /// <summary>
        /// FPGA错误标志
        /// </summary>
        private Boolean[] isFPGAFaultShows = new Boolean[6];

        /// <summary>
        /// 通信错误标志
        /// </summary>
        private Boolean[] isCommunicationFaultShows = new Boolean[6];

        /// <summary>
        /// 离线故障标志
        /// </summary>
        private Boolean[] isOfflineFaultShows = new Boolean[6];

        /// <summary>
        /// 是否发送命令标志
        /// </summary>
        private Boolean isCommandSend = true;

        /// <summary>
        /// 故障发生信号量
        /// </summary>
        AutoResetEvent faultOccurEvent = new AutoResetEvent(false);

        /// <summary>
        /// 系统故障信号量
        /// </summary>
        AutoResetEvent systemFaultEvent = new AutoResetEvent(false);

        /// <summary>
        /// 最大高度
        /// </summary>
        public double setMaxHeight = 800;

        /// <summary>
        /// 错误信息
        /// </summary>
        string systemFaultContent = "";

        /// <summary>
        /// 电压错误信息
        /// </summary>
        string voltageFaultContent = "";

        /// <summary>
        /// 电流错误信息
        /// </summary>
        string currentFaultContent = "";

        /// <summary>
        /// 光路错误信息
        /// </summary>
        string lightPathFaultContent = "";

        /// <summary>
        /// 通信错误信息
        /// </summary>
        string communicationFaultContent = "";

        /// <summary>
        /// 使用错误信息
        /// </summary>
        string useFaultContent = "";

        #endregion

        #region private
        /// <summary>
        /// An AutoResetEvent that starts unsignaled: a waiter blocks until some code calls Set, and
        /// each Set releases a single waiter before the event resets by itself.
        /// </summary>
        AutoResetEvent LaserConnectEvent = new AutoResetEvent(false);

        Boolean isAfterSalesShow = true;

        Boolean isNewFlowMeter = true;

        /// <summary>
        /// 命令是否结束标志
        /// </summary>
        Boolean isCommandEnd = true;

        /// <summary>
        /// 是否首次登录
        /// </summary>
        Boolean isFirstLogin = true;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public MainViewModel()
        {
            // The logger, child view-models and SNList are created first. BroadcastTimer_Elapsed
            // reads SNList.Count, so the list must exist before that timer can fire.
            mLog = LogManager.GetLogger("MainViewModel");
            AnalysisVM = new AnalysisUCViewModel();
			PromptVM = new PromptViewModel("");
            SNList = new AsyncObservableCollection<string>(false);

            //设置默认语言
            lanuageName = AppCfgService.GetSecondNode(AppCfgService.GetNode("Language"), "SelectedLanguage").GetAttribute("Value");
            // The configured language is applied before any localized text is read, so
            // OpenBtnContent and uartName further down are produced in that language.
            LanguageService.ChangeLanuageType(lanuageName);
            // Only the exact name "Chinese" gives index 0. Any other configured name gives 1.
            LanguageIndex = ("Chinese" == lanuageName) ? 0 : 1;

            //设置默认皮肤
            themeName = AppCfgService.GetSecondNode(AppCfgService.GetNode("Theme"), "SelectedTheme").GetAttribute("Value");
            // The theme is applied now, and themeName later marks which theme menu item starts
            // selected.
            ThemeService.ChangeThemeType(themeName);

            // The view-model starts disconnected, with both connection buttons enabled, no window
            // effect and a transparent flow-alarm background.
            IsValid = true;
            windowsEffect = null;
            FlowAlarmBackGround = Brushes.Transparent;
            isLaserConnected = false;
            // This is a chained assignment: the isUartConnected field is set to false first, and
            // then false goes through the IsTCPConected property.
            IsTCPConected = isUartConnected = false;
            isUartBtnEnable = true;
            isTCPClientBtnEnable = true;
            redlightSelectChannel = 0;
            // -1 lies outside every valid index, so no client entry starts selected.
            selectedClientIndex = -1;

            // The multi-device view is hidden only when the Style value is exactly "Single",
            // compared case-sensitively. Any other text shows it.
            IsMutiVisible = AppCfgService.GetSecondNode(AppCfgService.GetNode("DeviceStyle"), "Style").GetAttribute("Value").Equals("Single") ? false : true;

            extraSignalAngle = 180;
            rrpVisible = Visibility.Visible;
            isTemHumiVisible = true;
            
            #region 模块通道选择
            // The five channel collections are index-aligned. Channel index 5, for example, uses
            // IsMod_Checked[5], IsMod_Visibility[5], BackgroundColor[5], IsRedLight_Checked[5] and
            // RedLightBackgroundColor[5].
            IsMod_Checked = new System.Collections.ObjectModel.ObservableCollection<Boolean>();
            IsMod_Visibility = new System.Collections.ObjectModel.ObservableCollection<Boolean>();
            BackgroundColor = new System.Collections.ObjectModel.ObservableCollection<Brush>();
            IsRedLight_Checked = new System.Collections.ObjectModel.ObservableCollection<Boolean>();
            RedLightBackgroundColor = new System.Collections.ObjectModel.ObservableCollection<Brush>();

            // Indexes 0 to 40 are filled before any hardware data arrives, so bindings to any of
            // those 41 slots resolve from the start. Every channel starts unchecked, hidden and
            // transparent.
            for (int i = 0; i < 41; i++)
            {
                IsMod_Checked.Add(false);
                IsMod_Visibility.Add(false);
                BackgroundColor.Add(Brushes.Transparent);
                IsRedLight_Checked.Add(false);
                RedLightBackgroundColor.Add(Brushes.Transparent);
            }
            #endregion

            #region 状态栏初始化
            // The main remaining-days indicator starts shown and the secondary one collapsed.
            remainDaysVisible = Visibility.Visible;
            subRemainDaysVisible = Visibility.Collapsed;
            #endregion

            #region 语言和皮肤切换
            // Each language the service lists becomes a menu item. Only the item whose key equals
            // the configured lanuageName starts selected.
            LanguageList = new List<Menuitem>();
            foreach (var key in LanguageService.LanguageList)
            {
                LanguageList.Add(new Menuitem(key, new RelayCommand((para) =>
                {
                    // The command parameter is expected to be the clicked Menuitem, and its
                    // ItemHeader is used as the language key.
                    Menuitem mi = para as Menuitem;
                    LanguageService.ChangeLanuageType(mi.ItemHeader);

                    // MessageBox.Show is modal, so the selection marks below change only after the
                    // user dismisses the restart notice.
                    System.Windows.MessageBox.Show(LanguageService.GetString("Please restart the client after changing the language"));
                    // Selection is kept exclusive by clearing every item whose header differs from
                    // the clicked one, then marking the clicked item.
                    foreach (var item in LanguageList)
                    {
                        if (item.ItemHeader != mi.ItemHeader)
                        {
                            item.IsSelect = false;
                        }
                    }
                    mi.IsSelect = true;
                }), ((key == lanuageName) ? true : false)));
            }

            ThemeList = new List<Menuitem>();
            foreach (var key in ThemeService.ThemeList)
            {
                // Theme items work like the language items but show no restart notice. The change
                // takes effect at once through the ThemeChanged handler subscribed below.
                ThemeList.Add(new Menuitem(key, new RelayCommand((para) =>
                {
                    Menuitem mi = para as Menuitem;
                    ThemeService.ChangeThemeType(mi.ItemHeader);
                    foreach (var item in ThemeList)
                    {
                        if (item.ItemHeader != mi.ItemHeader)
                        {
                            item.IsSelect = false;
                        }
                    }
                    mi.IsSelect = true;
                }), ((key == themeName) ? true : false)));
            }
            #endregion
            
            WaveFormNums = new AsyncObservableCollection<int>(false);

            #region Timer定义

            //UI显示定时器
            TCPIPPollPeriod = Convert.ToInt32(AppCfgService.GetSecondNode(AppCfgService.GetNode("TimeList"), "TCPIPPollPeriod").GetAttribute("Value"));
            // All five periods are parsed with Convert.ToInt32, so a non-numeric Value throws a
            // FormatException here and stops construction.
            UartPollPeriod = Convert.ToInt32(AppCfgService.GetSecondNode(AppCfgService.GetNode("TimeList"), "UartPollPeriod").GetAttribute("Value"));
            TCPIPDelayPeriod = Convert.ToInt32(AppCfgService.GetSecondNode(AppCfgService.GetNode("TimeList"), "TCPIPDelayPeriod").GetAttribute("Value"));
            UartDelayPeriod = Convert.ToInt32(AppCfgService.GetSecondNode(AppCfgService.GetNode("TimeList"), "UartDelayPeriod").GetAttribute("Value"));
            ConnectLaserTime = Convert.ToInt32(AppCfgService.GetSecondNode(AppCfgService.GetNode("TimeList"), "ConnectLaserTime").GetAttribute("Value"));
            // A DispatcherTimer raises Tick on the dispatcher of the thread that creates it. It
            // starts now, so UITimer_Tick runs every second even before any link is open.
            UITimer = new DispatcherTimer();
            UITimer.Interval = TimeSpan.FromSeconds(1);
            UITimer.Tick += new EventHandler(UITimer_Tick);
            UITimer.Start();

            #endregion

            // This text matches UpdateOpenBtnContent(false), since no device is enabled yet.
            OpenBtnContent = LanguageService.GetString("open device");

            // These handlers re-raise property notifications and relocalize labels whenever either
            // service switches.
            ThemeService.ThemeChanged += new Action(ThemeService_ThemeChanged);
            LanguageService.LanguageChanged += new Action(LanguageService_LanguageChanged);

            isDeviceStyleEnable = true;

            #region
            // This timer is created but not started here. A System.Timers.Timer raises Elapsed on
            // a thread-pool thread, not on the UI thread.
            BroadcastTimer = new System.Timers.Timer();
            BroadcastTimer.Interval = BOARDCAST_INTERNAL;
            BroadcastTimer.Elapsed += new System.Timers.ElapsedEventHandler(BroadcastTimer_Elapsed);

            // The backing field is written directly, which raises no notification during
            // construction.
            uartName = LanguageService.GetString("Uart");
            #endregion

            #region 初始化电流PD等相关参数

            Currents = new AsyncObservableCollection<string>(false);
            PDValues = new AsyncObservableCollection<string>(false);
            IsPDAlarmShields = new AsyncObservableCollection<bool>(false);
            TValues = new AsyncObservableCollection<string>(false);
            IsTAlarmShields = new AsyncObservableCollection<bool>(false);

            // The first loop adds four entries to each of the five collections. The second loop
            // adds four more to Currents only, and one more entry goes to IsPDAlarmShields. The
            // resulting counts are Currents 8, PDValues 4, IsPDAlarmShields 5, TValues 4 and
            // IsTAlarmShields 4, and index-based bindings rely on these sizes.
            for (int i = 0; i < 4; i++)
			{
                 Currents.Add("");
				PDValues.Add("");
				IsPDAlarmShields.Add(false);
				TValues.Add("");
				IsTAlarmShields.Add(false);
			}
            for (int i = 0; i < 4; i++)
            {
                Currents.Add("");
            }
            IsPDAlarmShields.Add(false);

            // SubModulars starts empty.
            SubModulars = new AsyncObservableCollection<SubModular>(false);
            computerVersion = "V9.1.9";
            // Hidden still reserves layout space for the power warning, unlike Collapsed.
            IsPowerWarnVisible = Visibility.Hidden;

            RedBoardBrush = Brushes.Black;
            #endregion


            #region 主加工头
            // The main processing-head model is created last, after all collections exist.
            MainModulars = new MainModular();
            #endregion
        }

       
        #endregion

        #region Private方法
        /// <summary>
        /// Runs on a thread-pool thread at each broadcast interval and sends a discovery message
        /// through the UDP protocol manager. boradCastCount counts consecutive ticks that found
        /// SNList empty.
        /// </summary>
        void BroadcastTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            //搜索想要连接的Laser
            mProtocolManagerUDP.Boardcast("SOLDERIOFiberLasers\r\n");

            //如果没有搜索到Laser
            if (SNList.Count == 0)
            {
                // The limit check happens before the increment. With MaxBoradCastCount = 3, ticks
                // at counts 0 to 3 only increment, and the tick that starts at 4 gives up; the
                // counter still grows to 5 on that tick.
                if (boradCastCount > MaxBoradCastCount)
                {
                    // The notice runs on its own task, so this timer callback does not block on
                    // the modal box. PromptAbout and CloseComm run immediately without waiting for
                    // it to be dismissed.
                    TaskEx.Run(() =>
                    {
                        MessageBox.Show(LanguageService.GetString("Can't find Laser"));
                    });
                    PromptAbout(true);
                    CloseComm();
                }
                boradCastCount++;
            }
            else
            {
                // As soon as any entry is in SNList, the count goes back to 0.
                boradCastCount = 0;
            }
        }

        /// <summary>
        /// 多语言切换
        /// </summary>
        void LanguageService_LanguageChanged()
        {
            // The button label is re-read in the new language for the current isDeviceEnabled
            // state.
            UpdateOpenBtnContent(isDeviceEnabled);
            // The label is relocalized only while disconnected. While connected, UartName holds
            // the adapter's text set in OpenUart, and this step leaves it unchanged.
            if (!isUartConnected)
            {
                UartName = LanguageService.GetString("Uart");
            }
            
            // Raising these names makes the bindings read the indicators again under the new
            // language.
            OnPropertyChanged("IsModuleInter");
            OnPropertyChanged("IsEnableInter");
            OnPropertyChanged("IsPowerInter");
            // Status text is cleared because any old message would still be in the previous
            // language.
            StatusContent = "";
        }

        /// <summary>
        /// 设置打开关闭激光器内容
        /// </summary>
        /// <param name="isenable"></param>
        void UpdateOpenBtnContent(Boolean isenable)
        {
            // True means the device is on, so the button offers to close it.
            if (isenable)
            {
                OpenBtnContent = LanguageService.GetString("close device");
            }
            else
            {
                OpenBtnContent = LanguageService.GetString("open device");
            }
        }

        /// <summary>
        /// 皮肤切换使UI界面状态由波形状态切换为皮肤对应的状态
        /// </summary>
        void ThemeService_ThemeChanged()
        {
            // Every status indicator is announced so the bindings re-read it under the new theme.
            // An indicator property missing from this list keeps its old appearance until it
            // changes for another reason.
            OnPropertyChanged("IsModuleInter");
            OnPropertyChanged("IsEnableInter");
            OnPropertyChanged("IsPowerInter");
            OnPropertyChanged("IsBattery");
            OnPropertyChanged("IsWarning");
            OnPropertyChanged("IsLightOut");
            OnPropertyChanged("IsRedLightOut");
            OnPropertyChanged("IsWaterCold");
            OnPropertyChanged("IsQBH");
            OnPropertyChanged("IsStop");
            OnPropertyChanged("IsCurAndVol");
            OnPropertyChanged("IsTem");
            OnPropertyChanged("IsLightPath");
            OnPropertyChanged("IsOther");
            OnPropertyChanged("IsFPGA");
            OnPropertyChanged("IsDehumidifier");
            OnPropertyChanged("IsTCPConected");
            OnPropertyChanged("IsUartConnected");
        }

        /// <summary>
        /// 激光器广播提示和操作框
        /// </summary>
        /// <param name="ishide"></param>
        /// <param name="Content"></param>
        public void PromptAbout(Boolean ishide, string Content = "")
        {
            // The text is set even when hiding, so hiding with the default argument clears it.
            PromptVM.LaserConnectText = Content;
            // When hiding, the buttons follow the connection fields. TCP is checked first, so if
            // both flags were true only the TCP button would be enabled. With neither flag set,
            // both buttons are enabled.
            if (ishide)
            {
                PromptVM.IsPromptBoxHide = Visibility.Hidden;
                if(isTCPConected)
                {
                    IsTCPClientBtnEnable = true;
                    IsUartBtnEnable = false;
                }
                else if(isUartConnected)
                {
                    IsTCPClientBtnEnable = false;
                    IsUartBtnEnable = true;
                }
                else
                {
                    IsTCPClientBtnEnable = true;
                    IsUartBtnEnable = true;
                }
            }
            else
            {
                // While the prompt is visible, both connection buttons are disabled so no other
                // link can be started.
                PromptVM.IsPromptBoxHide = Visibility.Visible;
                IsUartBtnEnable = false;
                IsTCPClientBtnEnable = false;
            }
        }


        /// <summary>
        /// 设置串口属性并打开
        /// </summary>
        public async void InitialUartComm()
        {
            // The device-style selector stays disabled for the whole attempt and is re-enabled
            // only on the failure paths.
            IsDeviceStyleEnable = false;
            //获取Uart端口名称，默认为第一个有效端口
            Version vNew = new Version("9.5.0");
            Version vOld = new Version("2.0.0.0");
            if (IsFlowMeterNewPro)
            {
                try
                {
                    // Substring(1) drops the leading character of the firmware string, as in
                    // "V9.4.2" giving 9.4.2, which is below 9.5.0, so the user is asked to
                    // upgrade. An empty version (none read yet) is not checked.
                    if (!string.IsNullOrEmpty(SoftVersion) && new Version(SoftVersion.Substring(1)) < vNew)
                    {
                        // The notice is awaited, so PromptAbout and ClearUI run only after it is
                        // dismissed. The port is never opened on this path.
                        await TaskEx.Run(() =>
                        {
                            MessageBox.Show(LanguageService.GetString("Please upgrade the latest firmware"));
                        });
                        PromptAbout(true);
                        ClearUI();
                    }
                    else
                    {
                        //打开端口
                        if (OpenUart())
                        {
                            // On success the connection buttons, label and status are set before
                            // the awaited steps, so the UI shows the link as open while
                            // ConnectLaser and GetStyle run off the UI thread.
                            mLog.Info(string.Format("Uart {0} Openned!", UartName));

                            IsTCPClientBtnEnable = false;
                            IsUartBtnEnable = true;
                            OpenBtnContent = LanguageService.GetString("close device");
                            StatusContent = "";
                            // IsUartConnected is true before ConnectLaser runs, so
                            // LanguageService_LanguageChanged no longer overwrites UartName.
                            IsUartConnected = true;

                            //检查是否存在光纤激光器1//
                            await TaskEx.Run(() => ConnectLaser());

                            //获取激光器硬件配置信息
                            await TaskEx.Run(() => GetStyle());
                            // These run after GetStyle returns. The water-cold alarm is on for any
                            // IsWaterCold value other than 1, and the QBH alarm for any non-zero
                            // IsQBH: 0 and 0 give true and false. Both are set on their fields, so
                            // no change notification is raised for them here.
                            isWaterColdAlarm = IsWaterCold != 1;
                            isQBHAlarm = IsQBH != 0;

                            IsTemHumiVisible = true;
                        }
                        else
                        {
                            // The open failed. Everything is reset to a disconnected state, the
                            // localized failure is shown and logged, and PromptAbout(true) enables
                            // both connection buttons because neither connection flag is set.
                            IsDeviceStyleEnable = true;
                            PromptAbout(true);
                            IsUartBtnEnable = true;
                            OpenBtnContent = LanguageService.GetString("open device");
                            IsLaserConnected = false;
                            StatusContent = LanguageService.GetString("UartOpen");//串口打开失败

                            mLog.Error(StatusContent);
                            ClearUI();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in this branch lands here and is handled like a failed open.
                    // That includes a FormatException from a SoftVersion that does not parse after
                    // its first character is dropped, or an error inside ConnectLaser or GetStyle.
                    mLog.Error(ex.Message);
                    IsDeviceStyleEnable = true;
                    PromptAbout(true);
                    IsUartBtnEnable = true;
                    OpenBtnContent = LanguageService.GetString("open device");
                    IsLaserConnected = false;
                    StatusContent = LanguageService.GetString("UartOpen");//串口打开失败

                    mLog.Error(StatusContent);
                    ClearUI();
                }
            }
            else if (!string.IsNullOrEmpty(SoftVersion) && new Version(SoftVersion.Substring(1)) < vOld)
            {
                await TaskEx.Run(() =>
                {
                    MessageBox.Show(LanguageService.GetString("Please upgrade the latest firmware"));
                });
                PromptAbout(true);
                ClearUI();
            }
            else
            {
                //打开端口
                if (OpenUart())
                {
                    // This is the same open sequence as in the first branch, but it has no try
                    // around it here.
                    mLog.Info(string.Format("Uart {0} Openned!", UartName));

                    IsTCPClientBtnEnable = false;
                    IsUartBtnEnable = true;
                    OpenBtnContent = LanguageService.GetString("close device");
                    StatusContent = "";
                    IsUartConnected = true;

                    //检查是否存在光纤激光器1//
                    await TaskEx.Run(() => ConnectLaser());

                    //获取激光器硬件配置信息
                    await TaskEx.Run(() => GetStyle());
                    isWaterColdAlarm = IsWaterCold != 1;
                    isQBHAlarm = IsQBH != 0;

                    IsTemHumiVisible = true;
                }
                else
                {
                    // On failure the same reset as in the first branch applies.
                    IsDeviceStyleEnable = true;
                    PromptAbout(true);
                    IsUartBtnEnable = true;
                    OpenBtnContent = LanguageService.GetString("open device");
                    IsLaserConnected = false;
                    StatusContent = LanguageService.GetString("UartOpen");//串口打开失败

                    mLog.Error(StatusContent);
                    ClearUI();
                }
            }
        }

        /// <summary>
        /// Opens the serial link on the first port the system reports, with the settings of the
        /// Comms Uart entry, and hands it to the protocol manager. False when there is no port or
        /// it does not open.
        /// </summary>
        private bool OpenUart()
        {
            // Only ports[0] is used, whatever other ports exist.
            string[] ports = SerialPort.GetPortNames();
            if (ports.Length == 0)
            {
                return false;
            }
            // The adapter description joins the port name and the configured Description with a
            // colon, for example a port name, then ":", then the serial settings text.
            comm = CommFactory.Create(ports[0] + ":" + AppCfgService.GetSecondNode(AppCfgService.GetNode("Comms"), "Uart").GetAttribute("Description"));
            // Each call creates a new ProtocolManager and replaces the one held in
            // mProtocolManager.
            mProtocolManager = new ProtocolManager(ProtocolStyle.SerialPro);
            mProtocolManager.SetAdapter(comm);
            // The error handler is attached before Open so that errors raised while opening reach
            // Comm_CommAdapterError. Detaching with a new delegate works because delegates are
            // equal when they share the same target and method.
            comm.CommAdapterError += new CommAdapter.CommAdapterErrorHandler(Comm_CommAdapterError);
            if (!comm.Open())
            {
                comm.CommAdapterError -= new CommAdapter.CommAdapterErrorHandler(Comm_CommAdapterError);
                return false;
            }
            // Protocol replies are routed only once the port is open.
            mProtocolManager.mProtocol.ProtocolGetEvent += new Action<ProtocolItem>(MProtocol_ProtocolGetEvent);
            // From here on, UartName shows the adapter's own description.
            UartName = comm.ToString();
            return true;
        }

        /// <summary>
        /// 通讯错误处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="errInfo"></param>
        void Comm_CommAdapterError(CommAdapter sender, String errInfo)
        {
            // The common reset runs first: prompt hidden, both buttons enabled, label back to open
            // and laser marked disconnected. Each branch then decides whether to close the link
            // and overwrites the status text.
            PromptAbout(true);
            IsTCPClientBtnEnable = true;
            IsUartBtnEnable = true;
            IsDeviceStyleEnable = true;
            OpenBtnContent = LanguageService.GetString("open device");
            IsLaserConnected = false;
            StatusContent = LanguageService.GetString("Communication Interface Connection Error");

            // The checks run in order. "TCPDisconnect" is ProtocolManager's time-out; a plain "
            // Disconnect" message from the network is caught further down, without closing the
            // link.
            if (errInfo.Contains("TCPDisconnect"))
            {
                // Only the first SNList entry containing the connected IP's text is removed. The
                // break is needed because removing while a foreach is still enumerating would make
                // the enumerator throw.
                if(SNList!= null)
                {
                    foreach (string item in SNList)
                    {
                        if (item.Contains(App.gConnecttedIp.ToString()))
                        {
                            SNList.Remove(item);
                            break;
                        }
                    }
                }
                // The TCP link is closed, but UDP discovery is left running.
                CloseCommWithouUDP();
                // The text before the first space is put in front of the localized timeout
                // message.
                StatusContent = errInfo.Split(' ')[0] + LanguageService.GetString("TimeOut Close");
            }
            else if (errInfo.Contains("UartDisconnect"))
            {
                // For a lost serial link, everything is closed and SetUart is called.
                CloseComm();
                SetUart();
            }
            else if (errInfo.Equals("Forced to Disconnect"))
            {
                // The match here is exact, unlike the Contains checks above and below.
                CloseComm();
                StatusContent = LanguageService.GetString("You have been kicked offline by other computer");

            }
            else if (errInfo.Equals("Laser Out"))
            {
                CloseComm();
                StatusContent = LanguageService.GetString("Laser Out");
            }
            else if (errInfo.Contains(" Disconnect"))
            {
                // The leading token names the laser. For example, "X Disconnect" removes the first
                // SNList entry containing "X" and shows "X" followed by the localized "Laser Out".
                // The link stays open in this case.
                string[] temp = errInfo.Split(' ');
                foreach(string item in SNList)
                {
                    if (item.Contains(temp[0]))
                    {
                        SNList.Remove(item);
                        break;
                    }
                }
                
                StatusContent = temp[0]+ LanguageService.GetString("Laser Out");
            }
            else {
                // Any unrecognized error text closes the link.
                CloseComm();
                StatusContent = LanguageService.GetString("Communication Interface Connection Error");
            }

            // ClearUI runs on every branch after the branch-specific close, so the status text
            // set above is the one logged below.
            ClearUI();
			
            mLog.Error(statusContent);
        }

        #endregion
    }
}
