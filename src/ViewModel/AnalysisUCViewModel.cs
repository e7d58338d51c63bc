/*
 * Keeps the live data and axis settings for a chart of power and temperature over time. It also
 * provides a converter that turns a bool into one of the app's brushes. Samples arrive through
 * AddPower and AddTemperature, and each goes into one of 34 bindable series. AddPower moves a
 * ten-minute time window forward, and every add then drops at most one point that is older than
 * AxisXMin. The vertical mode flows from VerticalSelectIndex to VerticalChange to the
 * VerticalContent setter, which resets the Y range, point pattern and combo state. UpdateAxisXY
 * then adjusts the range for a given power or for a percentage scale. A language change re-runs
 * VerticalChange so the localized label and the dependent settings are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using SolteZo.Language;
using SolteZo.Model;

namespace SolteZo.ViewModel
{
    /// <summary>
    /// Every notifying setter below compares first and raises PropertyChanged only when the value
    /// really changes, so assigning the current value is a no-op with no side effects.
    /// </summary>
    internal class AnalysisUCViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Written by UpdateAxisXY and read by VerticalChange to choose the "(%)" or "(W)" suffix
        /// of the power label.
        /// </summary>
        private bool isPercentAxis = false;
        private List<int> shownTemIndexes;

        /// <summary>
        /// Integer arithmetic, so this evaluates to 6.
        /// </summary>
        public static int DrawHours = 24 / 4;
        /// <summary>
        /// Width in minutes of the sliding X window used by the constructor and AddPower; as a
        /// static it is shared by all instances and takes effect on the next AddPower.
        /// </summary>
        public static int DrawVisualMinutes = 10;

        /// <summary>
        /// Holds the power last passed to UpdateAxisXY, or 3000 before any call; the constructor
        /// derives the initial AxisYMax of 4000 from it.
        /// </summary>
        private int ratePower;
        /// <summary>
        /// Point label format with a unit suffix; it is rewritten by the VerticalContent setter and
        /// by UpdateAxisXY, whichever ran last.
        /// </summary>
        private string pattern;

        private string verticalContent;
        /// <summary>
        /// Stored as the enum but exposed as an int so a selector index can bind to it directly.
        /// </summary>
        private VerticalValueStyle verticalValueIndex;
        private int selectChannelIndex;

        private int axisYMax;
        private int axisYMin;
        private DateTime axisXMax;
        private DateTime axisXMin;
        private DateTime axisVisualXMax;
        private DateTime axisVisualXMin;
        private Visibility isChannelComboxVisible;
        private string curve3Name;
        private string curve4Name;
        private bool isComboEnable;

        #region UI properties

        public AsyncObservableCollection<ChannelItem> ControlChannelList { get; set; }
        /// <summary>
        /// Bound format text for points, with {S}, {A:HH:mm:ss} and {V} slots followed by a unit
        /// sign.
        /// </summary>
        public string Pattern
        {
            get { return pattern; }
            set
            {
                if (value != pattern)
                {
                    pattern = value;
                    OnPropertyChanged("Pattern");
                }
            }
        }

        /// <summary>
        /// Changing this label also switches the chart mode: the setter resets the Y range,
        /// Pattern, IsComboEnable and the selected channel before announcing the new text.
        /// </summary>
        public string VerticalContent
        {
            get { return verticalContent; }
            set
            {
                if (value != verticalContent)
                {
                    verticalContent = value;
                    // Power mode is detected by substring, so both labels VerticalChange builds
                    // ("Power W" plus "(W)" or "(%)") land here, while any other text falls to the
                    // temperature branch.
                    if (value.Contains(LanguageService.GetString("Power W")))
                    {
                        // These fixed bounds replace whatever UpdateAxisXY set, so UpdateAxisXY
                        // has to run after a mode change for its power or percent range to stay in
                        // force.
                        AxisYMax = 1000;
                        AxisYMin = 0;
                        Pattern = "{S}: {A:HH:mm:ss}--{V}‰";
                        IsComboEnable = false;
                        // The channel selection goes back to 0 in both branches, so every mode
                        // switch also raises the channel and PD notifications of
                        // SelectChannelIndex.
                        SelectChannelIndex = 0;
                    }
                    else
                    {
                        Pattern = "{S}: {A:HH:mm:ss}--{V}℃";
                        AxisYMax = 80;
                        AxisYMin = 10;
                        IsComboEnable = true;
                        SelectChannelIndex = 0;
                    }
                    // Raised last so that listeners to VerticalContent already see the new axis,
                    // pattern and combo state.
                    OnPropertyChanged("VerticalContent");
                }
            }
        }

        /// <summary>
        /// The int is cast to VerticalValueStyle with no range check, so any int is stored and read
        /// back unchanged.
        /// </summary>
        public int VerticalValueIndex
        {
            get { return (int) verticalValueIndex; }
            set
            {
                if (value != (int) verticalValueIndex)
                {
                    verticalValueIndex = (VerticalValueStyle) value;
                    OnPropertyChanged("VerticalValueIndex");
                }
            }
        }

        /// <summary>
        /// Besides its own change, this announces the PD value names so bindings on them re-read
        /// for the new channel.
        /// </summary>
        public int SelectChannelIndex
        {
            get { return selectChannelIndex; }
            set
            {
                if (value != selectChannelIndex)
                {
                    selectChannelIndex = value;
                    OnPropertyChanged("SelectChannelIndex");
                    // A negative index, such as -1 for a cleared selection, raises only
                    // SelectChannelIndex itself.
                    if (value >= 0)
                    {
                        OnPropertyChanged("PD1Value");
                        OnPropertyChanged("PD2Value");
                        // PD3Value is re-announced only for channels above 0; selecting 0
                        // refreshes PD1Value and PD2Value alone.
                        if (value > 0)
                        {
                            OnPropertyChanged("PD3Value");
                        }
                    }
                }
            }
        }

        public int AxisYMax
        {
            get { return axisYMax; }
            set
            {
                if (value != axisYMax)
                {
                    axisYMax = value;
                    OnPropertyChanged("AxisYMax");
                }
            }
        }

        public int AxisYMin
        {
            get { return axisYMin; }
            set
            {
                if (value != axisYMin)
                {
                    axisYMin = value;
                    OnPropertyChanged("AxisYMin");
                }
            }
        }

        public DateTime AxisXMax
        {
            get { return axisXMax; }
            set
            {
                if (value != axisXMax)
                {
                    axisXMax = value;
                    OnPropertyChanged("AxisXMax");
                }
            }
        }

        public DateTime AxisXMin
        {
            get { return axisXMin; }
            set
            {
                if (value != axisXMin)
                {
                    axisXMin = value;
                    OnPropertyChanged("AxisXMin");
                }
            }
        }

        public AsyncObservableCollection<TimeAndPara> DataCollections { get; set; }

        public AsyncObservableCollection<TimeAndPara> PowerCollections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem0Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem1Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem2Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem3Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem4Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem5Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem6Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem7Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem8Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem9Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem10Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem11Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem12Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem13Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem14Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem15Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem16Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem17Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem18Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem19Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem20Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem21Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem22Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem23Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem24Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem25Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem26Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem27Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem28Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem29Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem30Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem31Collections { get; set; }

        public AsyncObservableCollection<TimeAndPara> Tem32Collections { get; set; }

        public Dictionary<int, List<int>> SubModularAndChannel = new Dictionary<int, List<int>>();

        public DateTime AxisVisualXMax
        {
            get { return axisVisualXMax; }
            set
            {
                if (value != axisVisualXMax)
                {
                    axisVisualXMax = value;
                    OnPropertyChanged("AxisVisualXMax");
                }
            }
        }

        public DateTime AxisVisualXMin
        {
            get { return axisVisualXMin; }
            set
            {
                if (value != axisVisualXMin)
                {
                    axisVisualXMin = value;
                    OnPropertyChanged("AxisVisualXMin");
                }
            }
        }

        public Visibility IsChannelComboxVisible
        {
            get { return isChannelComboxVisible; }
            set
            {
                if (value != isChannelComboxVisible)
                {
                    isChannelComboxVisible = value;
                    OnPropertyChanged("IsChannelComboxVisible");
                }
            }
        }

        /// <summary>
        /// Grows one TemCell per ChannelItem in UpdateControlChannelList, so the two lists stay
        /// index-aligned as long as they are built there.
        /// </summary>
        public AsyncObservableCollection<TemCell> TemCollections { get; set; }

        public string Curve3Name
        {
            get { return curve3Name; }
            set
            {
                if (value != curve3Name)
                {
                    curve3Name = value;
                    OnPropertyChanged("Curve3Name");
                }
            }
        }

        public string Curve4Name
        {
            get { return curve4Name; }
            set
            {
                if (value != curve4Name)
                {
                    curve4Name = value;
                    OnPropertyChanged("Curve4Name");
                }
            }
        }

        public bool IsComboEnable
        {
            get { return isComboEnable; }
            set
            {
                if (value != isComboEnable)
                {
                    isComboEnable = value;
                    OnPropertyChanged("IsComboEnable");
                }
            }
        }

        /// <summary>
        /// Starts with a single Power series added in the constructor.
        /// </summary>
        public AsyncObservableCollection<SeriesCell> Curves { get; set; }

        #endregion

        /// <summary>
        /// Builds every series collection empty and sets up an initial ten-minute X window ending
        /// now.
        /// </summary>
        public AnalysisUCViewModel()
        {
            shownTemIndexes = new List<int>();
            VerticalSelectIndex = 0;
            PowerCollections = new AsyncObservableCollection<TimeAndPara>(false);
            ControlChannelList = new AsyncObservableCollection<ChannelItem>(false);
            Tem0Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem1Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem2Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem3Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem4Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem5Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem6Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem7Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem8Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem9Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem10Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem11Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem12Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem13Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem14Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem15Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem16Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem17Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem18Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem19Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem20Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem21Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem22Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem23Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem24Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem25Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem26Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem27Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem28Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem29Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem30Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem31Collections = new AsyncObservableCollection<TimeAndPara>(false);
            Tem32Collections = new AsyncObservableCollection<TimeAndPara>(false);
            TemCollections = new AsyncObservableCollection<TemCell>(false);
            Curves = new AsyncObservableCollection<SeriesCell>(false);
            Curves.Add(new SeriesCell(SeriesType.Power, Visibility.Visible, 0, 0));
            SelectChannelIndex = 0;
            // Fields are written directly here; no PropertyChanged handler can be attached while
            // the constructor runs, so no notifications are lost.
            axisVisualXMax = axisXMax = DateTime.Now;
            // Window start is now minus 10 × TicksPerMinute ticks, so at 12:10:00 the axis runs
            // from 12:00:00.
            axisXMin = axisXMax.Subtract(new TimeSpan(DrawVisualMinutes*TimeSpan.TicksPerMinute));
            ratePower = 3000;
            // Adds 1000 of headroom above the 3000 default, the same power + 1000 rule that
            // UpdateAxisXY applies.
            axisYMax = ratePower + 1000;
            axisYMin = 0;
            // The event is reached through the LanguageService type, and the subscription keeps
            // this instance referenced from there.
            LanguageService.LanguageChanged += LanguageService_LanguageChanged;
        }

        /// <summary>
        /// Rebuilds the localized texts after a language switch.
        /// </summary>
        void LanguageService_LanguageChanged()
        {
            // Re-runs the current mode so VerticalContent gets the new localized label; because
            // the text differs, its setter also resets the axis range and Pattern to the mode
            // defaults.
            VerticalChange(verticalSelectIndex);
            for (int i = 0; i < ControlChannelList.Count; i++)
            {
                // Each ChannelItem refreshes its own displayed text.
                ControlChannelList[i].UpdateUI();
            }
        }

        /// <summary>
        /// Stores the caller's list reference, so later changes to that list are visible through
        /// shownTemIndexes.
        /// </summary>
        public void UpdateSingleCurve(List<int> indexes)
        {
            shownTemIndexes = indexes;
        }

        /// <summary>
        /// Appends one ChannelItem and one TemCell per index without clearing, so ClearUCview (for
        /// the channel list) comes before a rebuild.
        /// </summary>
        public void UpdateControlChannelList()
        {
            try
            {
                // The bound is inclusive of the sub-device count: with App.gSubDeviceCount = 4 it
                // adds items 0 through 4, five in all.
                for (int i = 0; i < App.gSubDeviceCount + 1; i++)
                {
                    ControlChannelList.Add(new ChannelItem(i));
                    TemCollections.Add(new TemCell());
                }
            }
            catch (Exception)
            {
            }

            // Runs even after an exception, leaving whatever items were added before the failure.
            SelectChannelIndex = 0;
        }

        /// <summary>
        /// Applies a power value and scale choice to the Y axis and Pattern; in percent mode the
        /// range is fixed at 0–100 and the power only gets stored.
        /// </summary>
        public void UpdateAxisXY(int power, bool isPercent)
        {
            // isPercent is stored before returning so a later VerticalChange labels the axis "(%)"
            // instead of "(W)".
            isPercentAxis = isPercent;
            // Stored even in percent mode, so a later switch back can use it.
            ratePower = power;
            if (isPercent)
            {
                AxisYMax = 100;
                AxisYMin = 0;
                Pattern = "{S}: {A:HH:mm:ss}--{V}%";
                return;
            }
            // A non-percent call needs VerticalContent to be set already (VerticalChange has run),
            // because Contains is called on it.
            if (verticalContent.Contains(LanguageService.GetString("Power W")))
            {
                // Only power mode gets the derived range; for example, power 3000 gives AxisYMax
                // 4000 with AxisYMin 0.
                AxisYMax = power + 1000;
                AxisYMin = 0;
            }
            // Set outside the power check, so it also replaces the ℃ pattern while the temperature
            // mode is shown.
            Pattern = "{S}: {A:HH:mm:ss}--{V}W";
        }

        /// <summary>
        /// Appends a power sample stamped with the current time and slides the shared X window so
        /// it ends at that time.
        /// </summary>
        public void AddPower(double power)
        {
            // AxisXMin, set here, is also the cutoff AddTemperature uses, so temperature series
            // are trimmed against the window of the latest power sample.
            AxisXMax = DateTime.Now;
            AxisXMin = AxisXMax.Subtract(new TimeSpan(DrawVisualMinutes * TimeSpan.TicksPerMinute));

            // The series name is the localized "Power" text at the moment of adding, so points
            // added before a language change keep the old name.
            PowerCollections.Add(new TimeAndPara(LanguageService.GetString("Power"), DateTime.Now, power));
            // Index 0 always exists because a point was just added; only one stale point is
            // dropped per call, so at 12:10:00 a point from 11:59:59 goes, but a backlog of
            // several shrinks by one per sample.
            if (PowerCollections[0].Time.CompareTo(AxisXMin) < 0)
            {
                PowerCollections.RemoveAt(0);
            }
        }

        /// <summary>
        /// Appends a sample to the series chosen by channel 0 to 32; any other channel value
        /// matches no case and the sample is dropped without error.
        /// </summary>
        public void AddTemperature(int channel, string name, double temp)
        {
            // Each case does the same thing: it adds a point stamped now and then removes the
            // oldest point if it is earlier than AxisXMin.
            switch (channel)
            {
                case 0:
                    // This method never moves the window itself; AxisXMin is whatever AddPower or
                    // the constructor last set.
                    Tem0Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem0Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem0Collections.RemoveAt(0);
                    }
                    break;
                case 1:
                    Tem1Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem1Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem1Collections.RemoveAt(0);
                    }
                    break;
                case 2:
                    Tem2Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem2Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem2Collections.RemoveAt(0);
                    }
                    break;
                case 3:
                    Tem3Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem3Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem3Collections.RemoveAt(0);
                    }
                    break;
                case 4:
                    Tem4Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem4Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem4Collections.RemoveAt(0);
                    }
                    break;
                case 5:
                    Tem5Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem5Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem5Collections.RemoveAt(0);
                    }
                    break;
                case 6:
                    Tem6Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem6Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem6Collections.RemoveAt(0);
                    }
                    break;
                case 7:
                    Tem7Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem7Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem7Collections.RemoveAt(0);
                    }
                    break;
                case 8:
                    Tem8Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem8Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem8Collections.RemoveAt(0);
                    }
                    break;
                case 9:
                    Tem9Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem9Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem9Collections.RemoveAt(0);
                    }
                    break;
                case 10:
                    Tem10Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem10Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem10Collections.RemoveAt(0);
                    }
                    break;
                case 11:
                    Tem11Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem11Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem11Collections.RemoveAt(0);
                    }
                    break;
                case 12:
                    Tem12Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem12Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem12Collections.RemoveAt(0);
                    }
                    break;
                case 13:
                    Tem13Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem13Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem13Collections.RemoveAt(0);
                    }
                    break;
                case 14:
                    Tem14Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem14Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem14Collections.RemoveAt(0);
                    }
                    break;
                case 15:
                    Tem15Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem15Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem15Collections.RemoveAt(0);
                    }
                    break;
                case 16:
                    Tem16Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem16Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem16Collections.RemoveAt(0);
                    }
                    break;
                case 17:
                    Tem17Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem17Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem17Collections.RemoveAt(0);
                    }
                    break;
                case 18:
                    Tem18Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem18Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem18Collections.RemoveAt(0);
                    }
                    break;
                case 19:
                    Tem19Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem19Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem19Collections.RemoveAt(0);
                    }
                    break;
                case 20:
                    Tem20Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem20Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem20Collections.RemoveAt(0);
                    }
                    break;
                case 21:
                    Tem21Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem21Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem21Collections.RemoveAt(0);
                    }
                    break;
                case 22:
                    Tem22Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem22Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem22Collections.RemoveAt(0);
                    }
                    break;
                case 23:
                    Tem23Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem23Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem23Collections.RemoveAt(0);
                    }
                    break;
                case 24:
                    Tem24Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem24Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem24Collections.RemoveAt(0);
                    }
                    break;
                case 25:
                    Tem25Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem25Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem25Collections.RemoveAt(0);
                    }
                    break;
                case 26:
                    Tem26Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem26Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem26Collections.RemoveAt(0);
                    }
                    break;
                case 27:
                    Tem27Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem27Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem27Collections.RemoveAt(0);
                    }
                    break;
                case 28:
                    Tem28Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem28Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem28Collections.RemoveAt(0);
                    }
                    break;
                case 29:
                    Tem29Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem29Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem29Collections.RemoveAt(0);
                    }
                    break;
                case 30:
                    Tem30Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem30Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem30Collections.RemoveAt(0);
                    }
                    break;
                case 31:
                    Tem31Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem31Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem31Collections.RemoveAt(0);
                    }
                    break;
                // Channel 32 is the last series; a channel count above 33 would need another
                // collection and case here, in the constructor and in ClearUCview.
                case 32:
                    Tem32Collections.Add(new TimeAndPara(name, DateTime.Now, temp));
                    if (Tem32Collections[0].Time.CompareTo(AxisXMin) < 0)
                    {
                        Tem32Collections.RemoveAt(0);
                    }
                    break;
            }
        }


        /// <summary>
        /// Empties the power series, all 33 temperature series and the channel list, while the axis
        /// bounds and mode settings stay as they are until the next AddPower or mode change.
        /// </summary>
        public void ClearUCview()
        {
            PowerCollections.Clear();
            Tem0Collections.Clear();
            Tem1Collections.Clear();
            Tem2Collections.Clear();
            Tem3Collections.Clear();
            Tem4Collections.Clear();
            Tem5Collections.Clear();
            Tem6Collections.Clear();
            Tem7Collections.Clear();
            Tem8Collections.Clear();
            Tem9Collections.Clear();
            Tem10Collections.Clear();
            Tem11Collections.Clear();
            Tem12Collections.Clear();
            Tem13Collections.Clear();
            Tem14Collections.Clear();
            Tem15Collections.Clear();
            Tem16Collections.Clear();
            Tem17Collections.Clear();
            Tem18Collections.Clear();
            Tem19Collections.Clear();
            Tem20Collections.Clear();
            Tem21Collections.Clear();
            Tem22Collections.Clear();
            Tem23Collections.Clear();
            Tem24Collections.Clear();
            Tem25Collections.Clear();
            Tem26Collections.Clear();
            Tem27Collections.Clear();
            Tem28Collections.Clear();
            Tem29Collections.Clear();
            Tem30Collections.Clear();
            Tem31Collections.Clear();
            Tem32Collections.Clear();

            // Clearing the channel list lets a following UpdateControlChannelList start again from
            // index 0.
            ControlChannelList.Clear();
        }

        /// <summary>
        /// Backing field for the vertical mode: 1 selects temperature, 0 selects power.
        /// </summary>
        private int verticalSelectIndex;

        /// <summary>
        /// The field is assigned before VerticalChange runs, so when VerticalChange(0) sets
        /// VerticalSelectIndex to 0 it finds the value equal and does not recurse.
        /// </summary>
        public int VerticalSelectIndex
        {
            get { return verticalSelectIndex; }
            set
            {
                if (verticalSelectIndex != value)
                {
                    verticalSelectIndex = value;
                    VerticalChange(value);
                    OnPropertyChanged("VerticalSelectIndex");
                }
            }
        }

        /// <summary>
        /// Turns a mode index into the localized VerticalContent label, whose setter applies the
        /// mode's axis and pattern; indexes other than 0 and 1 change nothing.
        /// </summary>
        public void VerticalChange(int index)
        {
            if (index == 1)
            {
                VerticalContent = LanguageService.GetString("Temperature unit");
            }
            else if (index == 0)
            {
                // When called directly with 0 while index 1 is selected, this goes through the
                // setter, which calls VerticalChange(0) once more; the second content assignment
                // below then finds the same text and does nothing.
                VerticalSelectIndex = 0;
                // The suffix follows isPercentAxis at call time, so after UpdateAxisXY changes the
                // scale the label shows "(%)" only once VerticalChange runs again.
                VerticalContent = LanguageService.GetString("Power W") + (isPercentAxis ? "(%)" : "(W)");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private string linePattern;

        #region parameterssets

        /// <summary>
        /// Copies the delegate into a local first so a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A plain notifying text property with the same compare-then-notify rule.
        /// </summary>
        public string LinePattern
        {
            get { return this.linePattern; }
            set
            {
                if (value != linePattern)
                {
                    linePattern = value;
                    OnPropertyChanged("LinePattern");
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Maps a bool binding to one of the app's brushes, with the converter parameter choosing the
    /// color pair.
    /// </summary>
    class BooltoBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // With no parameter, true gives SwitchForeground and false gives ButtonBackground.
                if (parameter == null)
                {
                    if ((bool) value)
                        return App.SwitchForeground;
                    return App.ButtonBackground;
                }
                // The "false" parameter swaps the default pair, so true gives ButtonBackground.
                if (parameter.ToString() == "false")
                {
                    if ((bool) value)
                        return App.ButtonBackground;
                    return App.SwitchForeground;
                }
                else if (parameter.ToString() == "fault")
                {
                    if ((bool)value)
                        return App.FaultForeground;
                    return App.ButtonBackground;
                }
                else if (parameter.ToString() == "status")
                {
                    if ((bool)value)
                        return App.StatusForeground;
                    return App.ButtonBackground;
                }
                else if(parameter.ToString() == "tip")
                {
                    if((bool)value)
                        return App.StatusForeground;
                    return Brushes.Transparent;
                }
            }
            // Reached for a null value or an unrecognized parameter; a non-null value that is not
            // a bool throws at the cast in any branch.
            return App.ButtonBackground;
        }

        /// <summary>
        /// Converting back is not supported, so this converter suits only one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
