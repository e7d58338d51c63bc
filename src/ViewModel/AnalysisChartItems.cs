/*
 * Defines the data items behind the analysis charts: timestamped values collected into observable
 * series, plus the label, display pattern and visibility that bindings read. Each notifying class
 * raises PropertyChanged through an OnPropertyChanged helper that does nothing when no handler is
 * attached. Every series collection is created empty in its owner's constructor and grows only
 * through the owner's add methods.
 */
using System;
using System.Windows;
using System.Timers;
using System.ComponentModel;
using SolteZo.Language;
using SolteZo.Model;

namespace SolteZo.ViewModel
{
    /// <summary>
    /// One timestamped value; Name is left empty for points added through SeriesCell.AddSeriesData.
    /// </summary>
    internal class TimeAndPara
    {
        public TimeAndPara(string name, DateTime time, double para)
        {
            this.Name = name;
            this.Time = time;
            this.Para = para;
        }

        public string Name { get; set; }
        public DateTime Time { get; set; }
        public double Para { get; set; }
    }
    internal class ChannelItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Channel 0 is the main control; any other number n shows as the SubControl text followed
        /// by n, so 2 gives that text plus "2".
        /// </summary>
        public int channelInt = 0;
        public string ChannelText
        {
            get
            {
                // Built on every read from LanguageService and never cached.
                if (channelInt == 0)
                {
                    return LanguageService.GetString("MainControl");
                }
                else
                {
                    return LanguageService.GetString("SubControl") + channelInt.ToString();
                }
            }
        }
        public ChannelItem(int i)
        {
            channelInt = i;
        }
        /// <summary>
        /// Raising a change for ChannelText makes bindings read it again and pick up the current
        /// LanguageService strings.
        /// </summary>
        public void UpdateUI()
        {
            OnPropertyChanged("ChannelText");
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    internal class TemCell : INotifyPropertyChanged
    {
        public AsyncObservableCollection<TimeAndPara> TemSeries { get; set; }
        public TemCell()
        {
            TemSeries = new AsyncObservableCollection<TimeAndPara>(false);
        }

        public void AddPoint(string name, DateTime dt, double para)
        {
            TemSeries.Add(new TimeAndPara(name, dt, para));
        }
        /// <summary>
        /// Returns only the timestamp of the point at index, in TemSeries order.
        /// </summary>
        public DateTime this[int index]
        {
            get
            {
                return TemSeries[index].Time;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    internal class SeriesCell : INotifyPropertyChanged
    {
        public string Name { get; set; }
        private string pattern;
        public string Pattern
        {
            get { return pattern; }
            set
            {
                // PropertyChanged is raised only when the value differs, so setting the same
                // pattern again notifies nobody.
                if (value != pattern)
                {
                    pattern = value;
                    OnPropertyChanged("Pattern");
                }
            }
        }
        public AsyncObservableCollection<TimeAndPara> SeriesData { get; set; }
        private Visibility isVisible;
        public Visibility IsVisible
        {
            get { return isVisible; }
            set
            {
                if (value != isVisible)
                {
                    isVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }
        public SeriesType Type { get; private set; }
        public int SeriesIndex { get; private set; }
        public int ModularIndex { get; private set; }
        public SeriesCell(SeriesType type, Visibility visible = Visibility.Hidden, int index = 0, int channel = 0)
        {
            this.Type = type;
            this.SeriesIndex = index;
            // Power series ignore index in their name, while temperature series append it, so
            // index 3 gives the Temperature text followed by 3. The pattern's unit follows the
            // type: W for power and ℃ for temperature.
            if (type == SeriesType.Power)
            {
                this.Name = LanguageService.GetString("Power");
                this.Pattern = "{S}: {A:HH:mm:ss}--{V}W";
            }
            else
            {
                this.Name = LanguageService.GetString("Temperature") + index.ToString();
                this.Pattern = "{S}: {A:HH:mm:ss}--{V}℃";
            }
            SeriesData = new AsyncObservableCollection<TimeAndPara>(false);
            this.ModularIndex = channel;
            // Written to the field rather than the property, so the initial visibility raises no
            // PropertyChanged.
            this.isVisible = visible;
        }

        public void AddSeriesData(DateTime dt, double data)
        {
            SeriesData.Add(new TimeAndPara(string.Empty, dt, data));
        }
        /// <summary>
        /// point is a position in SeriesData, the same index that the two getters below take.
        /// </summary>
        public void RemoveSeriesPoint(int point)
        {
            SeriesData.RemoveAt(point);
        }

        public DateTime GetSeriesDataTime(int point)
        {
            return SeriesData[point].Time;
        }
        public double GetSeriesDataPara(int point)
        {
            return SeriesData[point].Para;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }

        }
    }
}
