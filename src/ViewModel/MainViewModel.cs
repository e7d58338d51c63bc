/*
 * Holds the bindable state of a WPF main window for a connected device: link flags, user
 * setpoints, readings kept as strings, fault and alarm indicators, version text, and the theme and
 * language choice. Nearly every property follows one pattern. The setter compares the new value
 * with its backing field and, only on a real change, stores it and calls OnPropertyChanged with
 * the property's name. Several setters do more: they copy values into static flags on App, update
 * the static gIsTcp, reset display text, show a range warning, reshape the AnalysisVM chart axes,
 * or switch the theme and language services. Read-only properties such as IsBtnEnabled mirror
 * other fields and refresh only because those fields' setters also raise their names.
 * SendFreeCommand passes a command line typed by the user to mProtocolManager once comm reports it
 * is open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SolteZo.Model;
using log4net;
using System.Timers;
using System.Text;
using SolteZo.Theme;
using SolteZo.Language;
using SolteZo.View;
using System.Linq;
using DevExpress.Xpf.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Interactivity;
using System.Windows.Media.Effects;
using Spire.Xls;
using System.Windows.Threading;

namespace SolteZo.ViewModel
{
    internal partial class MainViewModel : INotifyPropertyChanged, IValidationExceptionHandler
    {
        private bool isDeviceEnabled;
        /// <summary>
        /// These timing values are plain public fields, not notifying properties. Assigning them
        /// raises no PropertyChanged, so a binding shows the value it read first and misses later
        /// changes. Only the defaults are set here: 1000 and 1000 for the two poll periods, 0 and
        /// 2000 for the two delays, and 250 for ConnectLaserTime.
        /// </summary>
        public int TCPIPPollPeriod = 1000;
        public int UartPollPeriod = 1000;
        public int TCPIPDelayPeriod = 0;
        public int UartDelayPeriod = 2000;
        public int ConnectLaserTime = 250;
        /// <summary>
        /// 变化后才发送ON命令的才IsSubSecret
        /// </summary>
        private bool IsSubSecret = false;

        public const int BOARDCAST_INTERNAL = 5000;//即5000ms
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher thread that created it, so a Tick
        /// handler can set bound properties and touch UI elements directly without marshalling.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer UITimer;

        /// <summary>
        /// SendFreeCommand checks this adapter for null and for IsOpened() before sending anything.
        /// The send itself goes through mProtocolManager, so the two must be set up together: an
        /// open comm with a null mProtocolManager would fail at the call.
        /// </summary>
        private SolteZo.Model.CommAdapter comm;

        /// <summary>
        /// Two protocol managers are kept side by side. Among the members shown, only
        /// mProtocolManager is used to send, in SendFreeCommand.
        /// </summary>
        private SolteZo.Model.ProtocolManager mProtocolManager;
        private SolteZo.Model.ProtocolManager mProtocolManagerUDP;
        /// <summary>
        /// 日志
        /// </summary>
        private ILog mLog;
        /// <summary>
        /// 关机后轮询状态
        /// </summary>
        Timer mPollTimer;
        ///<summary>
        ///轮询命令列表
        ///</summary>
        List<string> mPollCommandList;
        /// <summary>
        ///状态轮询附加命令列表（任务条2020-0915）
        ///</summary>
        List<string> mPollAddCommandList;

        #region 增加显示
        /// <summary>
        /// 解锁按钮可用标记
        /// </summary>
        private bool isSecretShow;
        /// <summary>
        /// 输出可解锁标记
        /// </summary>
        private bool isUnlockShow;
        /// <summary>
        /// 维修中标记
        /// </summary>
        private bool isSelfCheckShow;
        /// <summary>
        /// 附加指令发标记
        /// </summary>
        private bool isAddCommandSend;
        /// <summary>
        /// 任务条水流量下限
        /// </summary>
        private int flowLowerLimit;
        ///<summary>
        ///UDPserver
        ///</summary>
        private CommAdapter UdpServer;
        #endregion

        /// <summary>
        /// All six panel flags start as true except isOnlyHumidityHigh, which starts false. Their
        /// setters below raise PropertyChanged only when the value actually flips, so assigning the
        /// current value again does nothing.
        /// </summary>
        private bool isSystem = true;
        private bool isCommunication = true;
        private bool isVoltage = true;
        private bool isCurrent = true;
        private bool isUse = true;
        private bool isOnlyHumidityHigh = false;

        #region variable
        /// <summary>
        /// 广播（暂时不用）
        /// </summary>
        public const int LaserConnectPeriod = 2000;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread. Unlike
        /// UITimer, any handler that touches WPF objects from it has to go through the Dispatcher.
        /// </summary>
        private System.Timers.Timer BroadcastTimer;

        public const int MaxBoradCastCount = 20;

        private int boradCastCount = 0;

        private int selectedClientIndex = 0;
        private DateTime uiTime;
        private string openBtnContent;
        /// <summary>
        /// The channel choice is stored as the ControlStyle enum but exposed to bindings as an int
        /// through ChannelSelectIndex. The literal 0 converts implicitly to any enum type, which
        /// lets the field start at 0.
        /// </summary>
        private ControlStyle channelSelectIndex = 0;
        /// <summary>
        /// These three are nullable, so a binding can show a third, indeterminate state (null)
        /// besides true and false. The Is*SetBtnEnabled getters return these fields as they are.
        /// </summary>
        private bool? isModuleInter = false;
        private bool? isEnableInter = false;
        private bool? isPowerInter = false;
        private bool isOffsetInter = false;
        private float powerSet;
        /// <summary>
        /// Hidden keeps the warning's layout space while invisible, so showing it does not shift
        /// neighbouring controls. Collapsed, used for the tip and RRP panel below, gives the space
        /// up.
        /// </summary>
        private Visibility isPowerWarnVisible = Visibility.Hidden;
        private System.Windows.Media.Brush humiAlarmBackGround = Brushes.Transparent;
        private Visibility tipVisible = Visibility.Collapsed;
        private string tipText = string.Empty;
        private Brush redBoardBrush;
        private int frequencySet;
        private int dutyCycleSet;
        private int biasCurrentSet;
        private int redlightPowerSet;
        private int redlightSelectChannel;
        private string powerRecv;
        private Visibility rrpVisible = Visibility.Collapsed;
        /// <summary>
        /// The unit starts as "(%)" until RatedPower first runs its axis update. Both branches of
        /// that update set it to "(‰)", and nothing shown sets it back.
        /// </summary>
        private string powerUnit = "(%)";
        private string setPowerRecv;
        private string setPowerRecvOn;
        private string humidityRecv;
        private string temRecv;
        private string frequencyRecv;
        private string dutyCycleRecv;
        private string redlightPowerRecv;
        private string powerVoltage;
        private string twelveVoltage;
        private string fiveVoltage;
        private string nfiveVoltage;
        private string threePointThreeVoltage;
        private string offsetCurrent;
        private string userLightOutTotalTime;
        private string absoluteTimeStr;
        private bool? redlightEnable;
        private string bluetoothVersion;
        private string sequenceNum;
        private string productNum;
        private string ratedPower;
        private int isWaterCold;
        private int isQBH;
        private int isStop;
        private int isCurAndVol;
        private bool isTem;
        private bool isLightPath;
        private int isDehumidifier;
        private int isOther;
        private int isFPGA;
        private bool isWarning;
        private bool isBattery;
        private bool isLightOut;
        private bool isRedLightOut;
        private bool isLaserConnected;
        /// <summary>
        /// gIsTcp is static, so every MainViewModel instance and any other code share one flag.
        /// Connecting by TCP sets it to true and connecting by UART sets it to false. Neither
        /// disconnect changes it, so it records whichever link connected last.
        /// </summary>
        public static bool gIsTcp = false;

        private bool isTCPConected = false;
        private bool isUartConnected = false;
        /// <summary>
        /// 任务号
        /// </summary>
        private string commandNum;
        /// <summary>
        /// 任务描述
        /// </summary>
        private string commandDetail;
        /// <summary>
        /// 状态码
        /// </summary>
        private string statusContent;
        /// <summary>
        /// 状态码颜色
        /// </summary>
        private Brush statusContentColor = Brushes.Red;
        private bool isUartBtnEnable = false;
        private bool isTCPClientBtnEnable = false;
        private bool isAbsoluteTimeVisible = false;
        private string runningWaveNo;
        private string themeName;
        private string lanuageName;
        private string remainDays;
        private Visibility remainDaysVisible;
        private int languageIndex = 0;
        private Visibility subRemainDaysVisible;

        private string discharge;
        private string qbhDischarge;
        private bool isHaveQBHDischarge = false;
        private bool isHaveLaserDischarge = false;
        private bool isDeviceStyleEnable = true;

        /// <summary>
        /// A null Effect means the window is drawn with no effect applied; binding a blur or shadow
        /// here changes that.
        /// </summary>
        private Effect windowsEffect = null;
        private Brush flowAlarmBackGround = Brushes.Transparent;

        private string watercoldFaultContent;
        private string qbhFaultContent;
        private string stopFaultContent;
        private string curandvolFaultContent;
        private string temFaultContent;
        private string lightpathFaultContent;
        private string otherFaultContent;
        private string dehumidifierFaultContent;
        private string fpgaFaultContent;
        private bool isMutiVisible = false;
        private bool isEn = false;
        private bool isPWM;
        private string adValue;
        private string uartName;
        private string netInfo;

        private string extraSignalFault;
        private double extraSignalAngle;

        private bool isFlowMeterNewPro;

        #region Version
        private string softVersion;
        private string fpgaVersion;
        private string subSoftVersion;
        private string subFPGAVersion;
        private string computerVersion;
        #endregion
        #endregion

        private bool isCurrentShield;
        private bool isWaterColdAlarm;
        private bool isQBHAlarm;
        private bool isVoltageAlarm;
        private string alarmCode;
        private bool isFaultOutputOpen;
        private string troubleInfoFileName;
        private bool isEnable = true;
        private bool isTemHumiVisible = true;
        private bool isRedLightVisibility = true;
        public bool isAutoSendRFS1 = true;

        #region collection
        /// <summary>
        /// IsValid is an automatic property, so setting it raises no PropertyChanged, unlike the
        /// properties around it.
        /// </summary>
        public bool IsValid { get; set; }
        /// <summary>
        /// The double is compared with !=, so any change in the value, however small, notifies. NaN
        /// is never equal to itself, so assigning NaN notifies on every assignment, even when the
        /// field already holds NaN.
        /// </summary>
        public double SetMaxHeight
        {
            get
            {
                return setMaxHeight;
            }
            set
            {
                if (value != setMaxHeight)
                {
                    setMaxHeight = value;
                    OnPropertyChanged("SetMaxHeight");
                }
            }
        }
        public bool IsSystem
        {
            get
            {
                return isSystem;
            }
            set
            {
                if (value != isSystem)
                {
                    isSystem = value;
                    OnPropertyChanged("IsSystem");
                }
            }
        }
        public bool IsCommunication
        {
            get
            {
                return isCommunication;
            }
            set
            {
                if (value != isCommunication)
                {
                    isCommunication = value;
                    OnPropertyChanged("IsCommunication");
                }
            }
        }
        public bool IsVoltage
        {
            get
            {
                return isVoltage;
            }
            set
            {
                if (value != isVoltage)
                {
                    isVoltage = value;
                    OnPropertyChanged("IsVoltage");
                }
            }
        }
        public bool IsCurrent
        {
            get
            {
                return isCurrent;
            }
            set
            {
                if (value != isCurrent)
                {
                    isCurrent = value;
                    OnPropertyChanged("IsCurrent");
                }
            }
        }
        public bool IsUse
        {
            get
            {
                return isUse;
            }
            set
            {
                if (value != isUse)
                {
                    isUse = value;
                    OnPropertyChanged("IsUse");
                }
            }
        }
        public bool IsOnlyHumidityHigh
        {
            get
            {
                return isOnlyHumidityHigh;
            }
            set
            {
                if (value != isOnlyHumidityHigh)
                {
                    isOnlyHumidityHigh = value;
                    OnPropertyChanged("IsOnlyHumidityHigh");
                }
            }
        }

        public AsyncObservableCollection<string> SNList { get; set; }

        public AnalysisUCViewModel AnalysisVM { get; set; }

        public int SelectedClientIndex
        {
            get
            {
                return selectedClientIndex;
            }
            set
            {
                if (value != selectedClientIndex)
                {
                    selectedClientIndex = value;
                    OnPropertyChanged("SelectedClientIndex");
                }
            }
        }
        public DateTime UITime
        {
            get
            {
                return uiTime;
            }
            set
            {
                if (value != uiTime)
                {
                    uiTime = value;
                    OnPropertyChanged("UITime");
                }
            }
        }
        public string OpenBtnContent
        {
            get
            {
                return openBtnContent;
            }
            set
            {
                if (value != openBtnContent)
                {
                    openBtnContent = value;
                    OnPropertyChanged("OpenBtnContent");
                }
            }
        }
        /// <summary>
        /// The getter casts the enum field to int, and the setter casts the int back to
        /// ControlStyle before storing it. An enum cast in C# does not check the value against the
        /// declared members, so any integer a binding supplies is stored as it is.
        /// </summary>
        public int ChannelSelectIndex
        {
            get
            {
                return (int)channelSelectIndex;
            }
            set
            {
                if (value != (int)channelSelectIndex)
                {
                    channelSelectIndex = (ControlStyle)value;
                    OnPropertyChanged("ChannelSelectIndex");
                   
                }
            }
        }
        /// <summary>
        /// IsBtnEnabled has no setter and no field of its own; it reports isLaserConnected. Its
        /// change notice is raised from the IsLaserConnected and IsTCPConected setters, so a
        /// binding refreshes when either of those changes.
        /// </summary>
        public bool IsBtnEnabled
        {
            get
            {
                return isLaserConnected;
            }
        }
        /// <summary>
        /// Each of these three read-only properties returns one of the nullable *Inter fields. They
        /// are refreshed by their matching IsPowerInter, IsModuleInter and IsEnableInter setters,
        /// and all three are also refreshed when IsTCPConected changes.
        /// </summary>
        public bool? IsPowerSetBtnEnabled
        {
            get
            {
                return isPowerInter;
            }
        }
        public bool? IsModuleSetBtnEnabled
        {
            get
            {
                return isModuleInter;
            }
        }
        public bool? IsEnableSetBtnEnabled
        {
            get
            {
                return isEnableInter;
            }
        }
        /// <summary>
        /// != on bool? compares the null state too, so a change from null to false counts as a
        /// change. The setter raises notices for both IsModuleInter and the derived
        /// IsModuleSetBtnEnabled.
        /// </summary>
        public bool? IsModuleInter
        {
            get
            {
                return isModuleInter;
            }
            set
            {
                if (value != isModuleInter)
                {
                    isModuleInter = value;
                    OnPropertyChanged("IsModuleInter");
                    OnPropertyChanged("IsModuleSetBtnEnabled");
                }
            }
        }
        public bool? IsEnableInter
        {
            get
            {
                return isEnableInter;
            }
            set
            {
                if (value != isEnableInter)
                {
                    isEnableInter = value;
                    OnPropertyChanged("IsEnableInter");
                    OnPropertyChanged("IsEnableSetBtnEnabled");
                }
            }
        }
        public bool? IsPowerInter
        {
            get
            {
                return isPowerInter;
            }
            set
            {
                if (value != isPowerInter)
                {
                    isPowerInter = value;
                    OnPropertyChanged("IsPowerInter");
                    OnPropertyChanged("IsPowerSetBtnEnabled");
                }
            }
        }
        public bool IsOffsetInter
        {
            get
            {
                return isOffsetInter;
            }
            set
            {
                if (value != isOffsetInter)
                {
                    isOffsetInter = value;
                    OnPropertyChanged("IsOffsetInter");
                }
            }
        }
        /// <summary>
        /// The float is compared exactly, and the range check runs only when the value changes,
        /// after PowerSet's own notice.
        /// </summary>
        public float PowerSet
        {
            get
            {
                return powerSet;
            }
            set
            {
                if (value != powerSet)
                {
                    powerSet = value;
                    OnPropertyChanged("PowerSet");
                    // Values from 0 to 105 inclusive are accepted. For example, 105 gives a black
                    // border with the warning hidden, while 105.5 or -0.1 gives a red border with
                    // the warning visible. Because the field starts at 0, RedBoardBrush keeps its
                    // initial null until PowerSet first takes a different value.
                    float maxPower = 105.0f;
                    if (value > maxPower || value < 0)
                    {
                        RedBoardBrush = Brushes.Red;
                        IsPowerWarnVisible = Visibility.Visible;
                    }
                    else
                    {
                        RedBoardBrush = Brushes.Black;
                        IsPowerWarnVisible = Visibility.Hidden;
                    }
                }
            }
        }

        public Visibility IsPowerWarnVisible
        {
            get
            {
                return isPowerWarnVisible;
            }
            set
            {
                if (value != isPowerWarnVisible)
                {
                    isPowerWarnVisible = value;
                    OnPropertyChanged("IsPowerWarnVisible");
                }
            }
        }
        /// <summary>
        /// Brushes are compared by reference. A newly created brush of the same colour counts as a
        /// change and notifies, while reassigning the same shared instance, such as
        /// Brushes.Transparent, does not.
        /// </summary>
        public Brush HumiAlarmBackGround
        {
            get
            {
                return humiAlarmBackGround;
            }
            set
            {
                if (value != humiAlarmBackGround)
                {
                    humiAlarmBackGround = value;
                    OnPropertyChanged("HumiAlarmBackGround");
                }
            }
        }
        public Visibility TipVisible
        {
            get
            {
                return tipVisible;
            }
            set
            {
                if (value != tipVisible)
                {
                    tipVisible = value;
                    OnPropertyChanged("TipVisible");
                }
            }
        }
        public string TipText
        {
            get
            {
                return tipText;
            }
            set
            {
                if (value != tipText)
                {
                    tipText = value;
                    OnPropertyChanged("TipText");
                }
            }
        }
        public Brush RedBoardBrush
        {
            get
            {
                return redBoardBrush;
            }
            set
            {
                if (value != redBoardBrush)
                {
                    redBoardBrush = value;
                    OnPropertyChanged("RedBoardBrush");
                }
            }
        }
        public int FrequencySet
        {
            get
            {
                return frequencySet;
            }
            set
            {
                if (value != frequencySet)
                {
                    frequencySet = value;
                    OnPropertyChanged("FrequencySet");
                }
            }
        }
        public int DutyCycleSet
        {
            get
            {
                return dutyCycleSet;
            }
            set
            {
                if (value != dutyCycleSet)
                {
                    dutyCycleSet = value;
                    OnPropertyChanged("DutyCycleSet");
                }
            }
        }
        public int BiasCurrentSet
        {
            get
            {
                return biasCurrentSet;
            }
            set
            {
                if (value != biasCurrentSet)
                {
                    biasCurrentSet = value;
                    OnPropertyChanged("BiasCurrentSet");
                }
            }
        }
        public int RedlightPowerSet
        {
            get
            {
                return redlightPowerSet;
            }
            set
            {
                if (value != redlightPowerSet)
                {
                    redlightPowerSet = value;
                    OnPropertyChanged("RedlightPowerSet");
                }
            }
        }
        public int RedlightSelectChannel
        {
            get
            {
                return redlightSelectChannel;
            }
            set
            {
                if (value != redlightSelectChannel)
                {
                    redlightSelectChannel = value;
                    OnPropertyChanged("RedlightSelectChannel");
                }
            }
        }
        /// <summary>
        /// The readings are held as strings, which the string inequality operator compares by
        /// content. A repeated reading with the same text therefore raises no notice, even when a
        /// new packet arrived.
        /// </summary>
        public string PowerRecv
        {
            get
            {
                return powerRecv;
            }
            set
            {
                if (value != powerRecv)
                {
                    powerRecv = value;
                    OnPropertyChanged("PowerRecv");
                }
            }
        }
        /// <summary>
        /// RatedPower's setter drives this panel: it is collapsed when the product number does not
        /// contain the rated power text and visible when it does.
        /// </summary>
        public Visibility RRPVisible
        {
            get
            {
                return rrpVisible;
            }
            set
            {
                if (value != rrpVisible)
                {
                    rrpVisible = value;
                    OnPropertyChanged("RRPVisible");
                }
            }
        }
        public string PowerUnit
        {
            get
            {
                return powerUnit;
            }
            set
            {
                if (value != powerUnit)
                {
                    powerUnit = value;
                    OnPropertyChanged("PowerUnit");
                }
            }
        }
        public string SetPowerRecv
        {
            get
            {
                return setPowerRecv;
            }
            set
            {
                if (value != setPowerRecv)
                {
                    setPowerRecv = value;
                    OnPropertyChanged("SetPowerRecv");
                }
            }
        }
        public string SetPowerRecvOn
        {
            get
            {
                return setPowerRecvOn;
            }
            set
            {
                if (value != setPowerRecvOn)
                {
                    setPowerRecvOn = value;
                    OnPropertyChanged("SetPowerRecvOn");
                }
            }
        }
        public string HumidityRecv
        {
            get
            {
                return humidityRecv;
            }
            set
            {
                if (value != humidityRecv)
                {
                    humidityRecv = value;
                    OnPropertyChanged("HumidityRecv");
                }
            }
        }
        public string TemRecv
        {
            get
            {
                return temRecv;
            }
            set
            {
                if (value != temRecv)
                {
                    temRecv = value;
                    OnPropertyChanged("TemRecv");
                }
            }
        }
        public string FrequencyRecv
        {
            get
            {
                return frequencyRecv;
            }
            set
            {
                if (value != frequencyRecv)
                {
                    frequencyRecv = value;
                    OnPropertyChanged("FrequencyRecv");
                }
            }
        }
        public string DutyCycleRecv
        {
            get
            {
                return dutyCycleRecv;
            }
            set
            {
                if (value != dutyCycleRecv)
                {
                    dutyCycleRecv = value;
                    OnPropertyChanged("DutyCycleRecv");
                }
            }
        }
        public string RedlightPowerRecv
        {
            get
            {
                return redlightPowerRecv;
            }
            set
            {
                if (value != redlightPowerRecv)
                {
                    redlightPowerRecv = value;
                    OnPropertyChanged("RedlightPowerRecv");
                }
            }
        }
        public string PowerVoltage
        {
            get
            {
                return powerVoltage;
            }
            set
            {
                if (value != powerVoltage)
                {
                    powerVoltage = value;
                    OnPropertyChanged("PowerVoltage");
                }
            }
        }
        public string TwelveVoltage
        {
            get
            {
                return twelveVoltage;
            }
            set
            {
                if (value != twelveVoltage)
                {
                    twelveVoltage = value;
                    OnPropertyChanged("TwelveVoltage");
                }
            }
        }
        public string FiveVoltage
        {
            get
            {
                return fiveVoltage;
            }
            set
            {
                if (value != fiveVoltage)
                {
                    fiveVoltage = value;
                    OnPropertyChanged("FiveVoltage");
                }
            }
        }
        public string NfiveVoltage
        {
            get
            {
                return nfiveVoltage;
            }
            set
            {
                if (value != nfiveVoltage)
                {
                    nfiveVoltage = value;
                    OnPropertyChanged("NfiveVoltage");
                }
            }
        }
        public string ThreePointThreeVoltage
        {
            get
            {
                return threePointThreeVoltage;
            }
            set
            {
                if (value != threePointThreeVoltage)
                {
                    threePointThreeVoltage = value;
                    OnPropertyChanged("ThreePointThreeVoltage");
                }
            }
        }
        public string OffsetCurrent
        {
            get
            {
                return offsetCurrent;
            }
            set
            {
                if (value != offsetCurrent)
                {
                    offsetCurrent = value;
                    OnPropertyChanged("OffsetCurrent");
                }
            }
        }
        public string UserLightOutTotalTime
        {
            get
            {
                return userLightOutTotalTime;
            }
            set
            {
                if (value != userLightOutTotalTime)
                {
                    userLightOutTotalTime = value;
                    OnPropertyChanged("UserLightOutTotalTime");
                }
            }
        }
        public string AbsoluteTimeStr
        {
            get
            {
                return absoluteTimeStr;
            }
            set
            {
                if (value != absoluteTimeStr)
                {
                    absoluteTimeStr = value;
                    OnPropertyChanged("AbsoluteTimeStr");
                }
            }
        }
        public bool? RedlightEnable
        {
            get
            {
                return redlightEnable;
            }
            set
            {
                if (value != redlightEnable)
                {
                    redlightEnable = value;
                    OnPropertyChanged("RedlightEnable");
                }
            }
        }
        public string BluetoothVersion
        {
            get
            {
                return bluetoothVersion;
            }
            set
            {
                if (value != bluetoothVersion)
                {
                    bluetoothVersion = value;
                    OnPropertyChanged("BluetoothVersion");
                }
            }
        }
        public string SequenceNum
        {
            get
            {
                return sequenceNum;
            }
            set
            {
                if (value != sequenceNum)
                {
                    sequenceNum = value;
                    OnPropertyChanged("SequenceNum");
                }
            }
        }
        /// <summary>
        /// The order of assignment matters here. RatedPower reads productNum, so its chart and unit
        /// update runs only if ProductNum already holds a non-empty value when RatedPower changes.
        /// </summary>
        public string ProductNum
        {
            get
            {
                return productNum;
            }
            set
            {
                if (value != productNum)
                {
                    productNum = value;
                    // Any change to the product number switches IsMutiVisible on, which also sets
                    // App.IsMuti to true. No setter shown switches it back off.
                    IsMutiVisible = true;
                    OnPropertyChanged("ProductNum");
                }
            }
        }
        public string RatedPower
        {
            get
            {
                return ratedPower;
            }
            set
            {
                if (value != ratedPower)
                {
                    // The field is stored before the work below. If that work throws, ratedPower
                    // already holds the new text, but the RatedPower notice at the end is never
                    // raised.
                    ratedPower = value;
                    // 功率
                    if (!string.IsNullOrEmpty(productNum) && !string.IsNullOrEmpty(ratedPower))
                    {
                        // This is a substring test. With productNum "AB3000", the rated power
                        // "3000" or "300" is found and takes the else branch, while "2000" takes
                        // this branch. AnalysisVM must be set whenever both strings are non-empty.
                        if (!productNum.Contains(ratedPower))
                        {
                            // Int32.Parse throws FormatException for text that is not an integer
                            // and OverflowException for a value outside the int range. The rated
                            // power must be plain digits such as "2000".
                            AnalysisVM.UpdateAxisXY(Int32.Parse(ratedPower), true);
                            RRPVisible = Visibility.Collapsed;
                            PowerUnit = "(‰)";
                        }
                        else
                        {
                            AnalysisVM.UpdateAxisXY(Int32.Parse(ratedPower), false);
                            RRPVisible = Visibility.Visible;
                            PowerUnit = "(‰)";
                            AnalysisVM.VerticalChange(1);
                        }

                        AnalysisVM.VerticalChange(0);
                    }
                    OnPropertyChanged("RatedPower");
                }
            }
        }
        /// <summary>
        /// Several indicators, such as this one, IsQBH, IsStop, IsCurAndVol, IsDehumidifier,
        /// IsOther and IsFPGA, are ints rather than bools. A binding or converter can therefore
        /// tell apart more than two states, whereas IsTem and IsLightPath carry only true or false.
        /// </summary>
        public int IsWaterCold
        {
            get
            {
                return isWaterCold;
            }
            set
            {
                if (value != isWaterCold)
                {
                    isWaterCold = value;
                    OnPropertyChanged("IsWaterCold");
                }
            }
        }
        public int IsQBH
        {
            get
            {
                return isQBH;
            }
            set
            {
                if (value != isQBH)
                {
                    isQBH = value;
                    OnPropertyChanged("IsQBH");
                }
            }
        }
        public int IsStop
        {
            get
            {
                return isStop;
            }
            set
            {
                if (value != isStop)
                {
                    isStop = value;
                    OnPropertyChanged("IsStop");
                }
            }
        }
        public int IsCurAndVol
        {
            get
            {
                return isCurAndVol;
            }
            set
            {
                if (value != isCurAndVol)
                {
                    isCurAndVol = value;
                    OnPropertyChanged("IsCurAndVol");
                }
            }
        }
        public bool IsTem
        {
            get
            {
                return isTem;
            }
            set
            {
                if (value != isTem)
                {
                    isTem = value;
                    OnPropertyChanged("IsTem");
                }
            }
        }
        public bool IsLightPath
        {
            get
            {
                return isLightPath;
            }
            set
            {
                if (value != isLightPath)
                {
                    isLightPath = value;
                    OnPropertyChanged("IsLightPath");
                }
            }
        }
        public int IsDehumidifier
        {
            get
            {
                return isDehumidifier;
            }
            set
            {
                if (value != isDehumidifier)
                {
                    isDehumidifier = value;
                    OnPropertyChanged("IsDehumidifier");
                }
            }
        }
        public int IsOther
        {
            get
            {
                return isOther;
            }
            set
            {
                if (value != isOther)
                {
                    isOther = value;
                    OnPropertyChanged("IsOther");
                }
            }
        }
        public int IsFPGA
        {
            get
            {
                return isFPGA;
            }
            set
            {
                if (value != isFPGA)
                {
                    isFPGA = value;
                    OnPropertyChanged("IsFPGA");
                }
            }
        }
        public bool IsWarning
        {
            get
            {
                return isWarning;
            }
            set
            {
                if (value != isWarning)
                {
                    isWarning = value;
                    OnPropertyChanged("IsWarning");
                }
            }
        }
        public bool IsBattery
        {
            get
            {
                return isBattery;
            }
            set
            {
                if (value != isBattery)
                {
                    isBattery = value;
                    OnPropertyChanged("IsBattery");
                }
            }
        }
        public bool IsLightOut
        {
            get
            {
                return isLightOut;
            }
            set
            {
                if (value != isLightOut)
                {
                    isLightOut = value;
                    OnPropertyChanged("IsLightOut");
                }
            }
        }
        public bool IsRedLightOut
        {
            get
            {
                return isRedLightOut;
            }
            set
            {
                if (value != isRedLightOut)
                {
                    isRedLightOut = value;
                    OnPropertyChanged("IsRedLightOut");
                }
            }
        }
        public bool IsLaserConnected
        {
            get
            {
                return isLaserConnected;
            }
            set
            {
                if (value != isLaserConnected)
                {
                    isLaserConnected = value;
                    // The value is copied to the static App.gIsLaserConnect before the notices are
                    // raised. Code that reads the static flag while handling IsLaserConnected's
                    // change therefore already sees the new state.
                    App.gIsLaserConnect =value;
                    OnPropertyChanged("IsLaserConnected");

                    // IsBtnEnabled returns isLaserConnected, so its notice has to be raised here;
                    // otherwise buttons bound to it would keep their old enabled state.
                    OnPropertyChanged("IsBtnEnabled");
                }
            }
        }
        public bool IsTCPConected
        {
            get
            {
                return isTCPConected;
            }
            set
            {
                if (value != isTCPConected)
                {
                    isTCPConected = value;
                    // When the TCP link drops, the network info text is cleared. When it connects,
                    // the shared gIsTcp flag is set to true. A drop leaves gIsTcp as it was.
                    if (!isTCPConected)
                    {
                        NetInfo = "";
                    }
                    else
                    {
                        gIsTcp = value;
                        
                    }
                    // A TCP change also raises notices for the button-state properties, so every
                    // control bound to them re-reads its enabled state whenever the TCP link
                    // changes.
                    OnPropertyChanged("IsTCPConected");
                    OnPropertyChanged("IsUartBtnEnable");
                    OnPropertyChanged("IsBtnEnabled");
                    OnPropertyChanged("IsPowerSetBtnEnabled");
                    OnPropertyChanged("IsModuleSetBtnEnabled");
                    OnPropertyChanged("IsEnableSetBtnEnabled");
                }
            }
        }
        public bool IsUartConnected
        {
            get
            {
                return isUartConnected;
            }
            set
            {
                if (value != isUartConnected)
                {
                    isUartConnected = value;
                    // When the UART link drops, the port label falls back to the localized "Uart"
                    // text. When it connects, gIsTcp is set to false, so a UART connection after a
                    // TCP one makes gIsTcp false again.
                    if (!value)
                    {
                        UartName = LanguageService.GetString("Uart");
                    }
                    else
                    {
                        gIsTcp = false;
                        
                    }
                    OnPropertyChanged("IsUartConnected");
                    OnPropertyChanged("IsTCPClientBtnEnable");
                }
            }
        }
        /// <summary>
        /// 任务号
        /// </summary>
        public string CommandNum
        {
            get
            {
                return commandNum;
            }
            set
            {
                // The operands are written in the other order here, but the behaviour matches the
                // other setters: only a real change notifies.
                if (commandNum != value)
                {
                    commandNum = value;
                    OnPropertyChanged("CommandNum");
                }
            }
        }
        /// <summary>
        /// 任务描述
        /// </summary>
        public string CommandDetail
        {
            get
            {
                return commandDetail;
            }
            set
            {
                if (value != commandDetail)
                {
                    commandDetail = value;
                    OnPropertyChanged("CommandDetail");
                }
            }
        }
        /// <summary>
        /// 状态码
        /// </summary>
        public string StatusContent
        {
            get
            {
                return statusContent;
            }
            set
            {
                if (value != statusContent)
                {
                    statusContent = value;
                    // The value must not be null once a status has been shown, because
                    // value.Equals is called on it directly. The text turns green if it exactly
                    // equals the localized "Connect Laser" or "Secret right" text, or if it
                    // contains the localized "Success" text anywhere. Any other text turns red.
                    if (value.Equals(LanguageService.GetString("Connect Laser")) || value.Equals(LanguageService.GetString("Secret right")) || value.Contains(LanguageService.GetString("Success")))
                    {
                         // The colour is chosen from the language active at the time of the
                         // assignment. Switching language later does not recolour a status that is
                         // already shown.
                         StatusContentColor=Brushes.Green;
                    }
                    else
                    {
                        StatusContentColor = Brushes.Red;
                    }
                    OnPropertyChanged("StatusContent");
                }
            }
        }
        /// <summary>
        /// 状态码颜色
        /// </summary>
        public Brush StatusContentColor
        {
            get
            {
                return statusContentColor;
            }
            set
            {
                if (value != statusContentColor)
                {
                    statusContentColor = value;
                    OnPropertyChanged("StatusContentColor");
                }
            }
        }
        public bool IsUartBtnEnable
        {
            get
            {
                return isUartBtnEnable;
            }
            set
            {
                if (value != isUartBtnEnable)
                {
                    isUartBtnEnable = value;
                    OnPropertyChanged("IsUartBtnEnable");
                }
            }
        }
        public bool IsTCPClientBtnEnable
        {
            get
            {
                return isTCPClientBtnEnable;
            }
            set
            {
                if (value != isTCPClientBtnEnable)
                {
                    isTCPClientBtnEnable = value;
                    OnPropertyChanged("IsTCPClientBtnEnable");
                }
            }
        }
        public bool IsAbsoluteTimeVisible
        {
            get
            {
                return isAbsoluteTimeVisible;
            }
            set
            {
                if (value != isAbsoluteTimeVisible)
                {
                    isAbsoluteTimeVisible = value;
                    OnPropertyChanged("IsAbsoluteTimeVisible");
                }
            }
        }

        public string RunningWaveNo
        {
            get
            {
                return runningWaveNo;
            }
            set
            {
                if (value != runningWaveNo)
                {
                    runningWaveNo = value;
                    OnPropertyChanged("RunningWaveNo");
                }
            }
        }
        /// <summary>
        /// 过程监控界面波形编号列表
        /// </summary>
        public AsyncObservableCollection<int> WaveFormNums { get; set; }
        /// <summary>
        /// 提示信息页面View Model
        /// </summary>
        public PromptViewModel PromptVM { get; set; }
        /// <summary>
        /// 设置界面主题菜单
        /// </summary>
        public List<Menuitem> ThemeList { get; set; }
        /// <summary>
        /// 设置界面语言菜单
        /// </summary>
        public List<Menuitem> LanguageList { get; set; }
        public string ThemeName
        {
            get
            {
                return themeName;
            }
            set
            {
                if (value != themeName)
                {
                    themeName = value;
                    // The theme service is called before the notice and only on a real change, so
                    // choosing the theme that is already current does not apply it again.
                    ThemeService.ChangeThemeType(value);
                    OnPropertyChanged("ThemeName");
                }
            }
        }
        public string LanuageName
        {
            get
            {
                return lanuageName;
            }
            set
            {
                if (value != lanuageName)
                {
                    lanuageName = value;
                    // The language service is switched before the notice. LanguageService lookups
                    // made afterwards, such as the "Uart" label or the status colour checks, use
                    // the new language.
                    LanguageService.ChangeLanuageType(value);
                    OnPropertyChanged("LanuageName");
                }
            }
        }

        public string RemainDays
        {
            get { return remainDays; }
            set
            {
                if (value != remainDays)
                {
                    remainDays = value;
                    OnPropertyChanged("RemainDays");
                }
            }
        }
        /// <summary>
        /// The field has no initializer, so it starts as default(Visibility), which is Visible.
        /// IsMainRemainDaysForever is true only when this is Collapsed; Hidden counts as not
        /// forever.
        /// </summary>
        public Visibility RemainDaysVisible
        {
            get
            { return remainDaysVisible; }
            set
            {
                if (value != remainDaysVisible)
                {
                    remainDaysVisible = value;
                    OnPropertyChanged("RemainDaysVisible");
                }
            }
        }

        public int LanguageIndex
        {
            get { return languageIndex; }
            set
            {
                if (value != languageIndex)
                {
                    languageIndex = value;
                    OnPropertyChanged("LanguageIndex");
                }

            }
        }

        /// <summary>
        /// This field has no initializer either, so the sub remaining-days display starts as
        /// Visible.
        /// </summary>
        public Visibility SubRemainDaysVisible
        {
            get { return subRemainDaysVisible; }
            set
            {
                if (value != subRemainDaysVisible)
                {
                    subRemainDaysVisible = value;
                    OnPropertyChanged("SubRemainDaysVisible");
                }
            }
        }
        public string Discharge
        {
            get
            { return discharge; }
            set
            {
                if (value != discharge)
                {
                    discharge = value;
                    OnPropertyChanged("Discharge");
                }
            }
        }
        public string QBHDischarge
        {
            get
            { return qbhDischarge; }
            set
            {
                if (value != qbhDischarge)
                {
                    qbhDischarge = value;
                    OnPropertyChanged("QBHDischarge");
                }
            }
        }

        public bool IsHaveQBHDischarge
        {
            get { return isHaveQBHDischarge; }
            set
            {
                if (value != isHaveQBHDischarge)
                {
                    isHaveQBHDischarge = value;
                    OnPropertyChanged("IsHaveQBHDischarge");
                }
            }
        }
        public bool IsHaveLaserDischarge
        {
            get { return isHaveLaserDischarge; }
            set
            {
                if (value != isHaveLaserDischarge)
                {
                    isHaveLaserDischarge = value;
                    OnPropertyChanged("IsHaveLaserDischarge");
                }
            }
        }
        public bool IsDeviceStyleEnable
        {
            get { return isDeviceStyleEnable; }
            set
            {
                if (value != isDeviceStyleEnable)
                {
                    isDeviceStyleEnable = value;
                    OnPropertyChanged("IsDeviceStyleEnable");
                }
            }
        }

        public Effect WindowsEffect
        {
            get { return windowsEffect; }
            set
            {
                if (value != windowsEffect)
                {
                    windowsEffect = value;
                    OnPropertyChanged("WindowsEffect");
                }
            }
        }
        public Brush FlowAlarmBackGround
        {
            get
            {
                return flowAlarmBackGround;
            }
            set
            {
                if (value != flowAlarmBackGround)
                {
                    flowAlarmBackGround = value;
                    OnPropertyChanged("FlowAlarmBackGround");
                }
            }
        }

        public bool IsMutiVisible
        {
            get { return isMutiVisible; }
            set
            {
                if (value != isMutiVisible)
                {
                    isMutiVisible = value;
                    // The flag is mirrored into the static App.IsMuti before the notice, so code
                    // that reads the static sees the same value as the binding.
                    App.IsMuti = value;
                    OnPropertyChanged("IsMutiVisible");
                
                }
            }
        }

        public bool IsAfterSalesShow
        {
            get { return isAfterSalesShow; }
            set
            {
                if (value != isAfterSalesShow)
                {
                    isAfterSalesShow = value;
                    OnPropertyChanged("IsAfterSalesShow");
                }
            }
        }

        public bool IsEn
        {
            get { return isEn; }
            set
            {
                if (value != isEn)
                {
                    isEn = value;
                    OnPropertyChanged("IsEn");
                }
            }
        }


        public bool IsPWM
        {
            get { return isPWM; }
            set
            {
                if (value != isPWM)
                {
                    isPWM = value;
                    OnPropertyChanged("IsPWM");
                }
            }
        }

        public string ADValue
        {
            get { return adValue; }
            set
            {
                if (value != adValue)
                {
                    adValue = value;
                    OnPropertyChanged("ADValue");
                }
            }
        }

        /// <summary>
        /// 串口名称
        /// </summary>
        public string UartName
        {
            get { return uartName; }
            set
            {
                if (value != uartName)
                {
                    uartName = value;
                    OnPropertyChanged("UartName");
                }
            }
        }

        /// <summary>
        /// IsTCPConected clears this to an empty string whenever the TCP link drops.
        /// </summary>
        public string NetInfo
        {
            get { return netInfo; }
            set
            {
                if (value != netInfo)
                {
                    netInfo = value;
                    OnPropertyChanged("NetInfo");
                }
            }
        }




        #region 外来信号

        public string ExtraSignalFault
        {
            get { return extraSignalFault; }
            set
            {
                if (value != extraSignalFault)
                {
                    extraSignalFault = value;
                    OnPropertyChanged("ExtraSignalFault");
                }
            }
        }

        /// <summary>
        /// The double is compared exactly, so the smallest change in the angle notifies any bound
        /// control.
        /// </summary>
        public double ExtraSignalAngle
        {
            get { return extraSignalAngle; }
            set
            {
                if (value != extraSignalAngle)
                {
                    extraSignalAngle = value;
                    OnPropertyChanged("ExtraSignalAngle");
                }
            }
        }

        public bool IsFlowMeterNewPro
        {
            get { return isFlowMeterNewPro; }
            set
            {
                if (value != isFlowMeterNewPro)
                {
                    isFlowMeterNewPro = value;
                    OnPropertyChanged("IsFlowMeterNewPro");
                }
            }
        }
        #endregion

        /// <summary>
        /// IsNewFlowMeter and IsFlowMeterNewPro are separate flags with separate backing fields;
        /// setting one does not change the other.
        /// </summary>
        public bool IsNewFlowMeter
        {
            get
            {
                return isNewFlowMeter;
            }
            set
            {
                if (value != isNewFlowMeter)
                {
                    isNewFlowMeter = value;
                    OnPropertyChanged("IsNewFlowMeter");
                }
            }
        }
        #endregion
        #region 过程曲线
        /// <summary>
        /// 过程曲线数据
        /// </summary>
        public IPointDataSource SegmentHaveRunCurveSource;

        /// <summary>
        /// 过程曲线
        /// </summary>
        private SynShowCurveWindow SynShowCurveWin = null;
        #endregion

        private bool bTip = false;

        private bool isLogin = false;

        private string freeCommand;
        /// <summary>
        /// A command typed by the user; its raw answer pops up (the isFree reply branch).
        /// </summary>
        public string FreeCommand
        {
            // FreeCommand is a plain property with no notice. A text box bound to it still writes
            // user input into it, but a value assigned from code is not shown by the binding.
            get { return freeCommand; }
            set { freeCommand = value; }
        }

        /// <summary>
        /// Nothing is sent while comm is null or closed, or while the command is null or empty.
        /// Otherwise CRLF is appended, so "ABC" goes out as "ABC\r\n". The command is passed
        /// through mProtocolManager with null and true as its other two arguments.
        /// </summary>
        public void SendFreeCommand()
        {
            if (comm != null && comm.IsOpened() && !string.IsNullOrEmpty(freeCommand))
            {
                mProtocolManager.SendCommand(freeCommand + "\r\n", null, true);
            }
        }

        /// <summary>
        /// PD lock per module, 0 for the main module and 1 to 32 for the others (RFC 2 codes
        /// 1600-1632).
        /// </summary>
        private bool[] gIsPDLocked = new bool[33];

        /// <summary>
        /// The emission command sent by OpenCloseLaser as "WE " + LightCommand: "Emit" switches the
        /// light on, "Stop" switches it off.
        /// </summary>
        public string LightCommand { get; set; }

        private bool isLaserOpen;
        /// <summary>
        /// Whether emission was last switched on.
        /// </summary>
        public bool IsLaserOpen
        {
            // The property only stores the value and notifies; it sends nothing to the device
            // itself.
            get { return isLaserOpen; }
            set
            {
                if (value != isLaserOpen)
                {
                    isLaserOpen = value;
                    OnPropertyChanged("IsLaserOpen");
                }
            }
        }

        /// <summary>
        /// The main licence needs no password: RLOCK answered FOREVER or N, which hide the remaining
        /// time.
        /// </summary>
        public bool IsMainRemainDaysForever
        {
            // The value is derived from RemainDaysVisible, but the RemainDaysVisible setter does
            // not raise this property's name. A binding to it only refreshes when code calls
            // UpDateProperty("IsMainRemainDaysForever") or another member raises that name.
            get { return RemainDaysVisible == Visibility.Collapsed; }
        }

        /// <summary>
        /// Sent as "EXTPW 2 123" instead of "EXTPW 1" when emission is switched on.
        /// </summary>
        public bool IsUDPDriver = false;

        /// <summary>
        /// Sub-station setting sent as "SBWT n" when emission is switched on.
        /// </summary>
        public int IsEnableSub = 0;

        /// <summary>
        /// Configuration scheme activated as "WBWT n" when emission is switched on.
        /// </summary>
        private int schemeIndex = 0;

        /// <summary>
        /// Every setter in this class raises this event with a hard-coded name string.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name must match the property exactly as spelled, including spellings such as
        /// "IsTCPConected", "LanuageName" and "NfiveVoltage". A different string raises a notice
        /// that no binding listens for.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate into a local before invoking it means a subscriber removed on
            // another thread between the null check and the call cannot cause a null dereference.
            // ?.Invoke does nothing when there are no subscribers.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises a change notification for any property name passed in, without setting a value.
        /// </summary>
        public void UpDateProperty(string property)
        {
            // This lets other objects make bindings re-read a property whose value changed without
            // passing through its setter, such as derived read-only properties like
            // IsMainRemainDaysForever.
            OnPropertyChanged(property);
        }
    }
}
