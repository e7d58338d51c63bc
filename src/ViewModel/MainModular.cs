/*
 * Bindable view-model objects for module readings. Modular gives each module a Temperatures list
 * and a PDs list, each seeded with one header row built from the localized "Value" and "Status"
 * strings. MainModular adds status flags and an alarm code, and SubModular adds a Currents list
 * and an index. HeaderItem holds one row's two strings, and Item adds a name. Setters raise
 * PropertyChanged only when the value differs, so writing the same value again does not refresh
 * bindings.
 */
using System.ComponentModel;
using SolteZo.Language;
using SolteZo.Model;

namespace SolteZo.ViewModel
{
    public class Modular : INotifyPropertyChanged
    {
        /// <summary>
        /// Row 0 is always the header row added by the constructor, and readings follow it.
        /// </summary>
        public AsyncObservableCollection<HeaderItem> Temperatures { get; set; }

        public AsyncObservableCollection<HeaderItem> PDs { get; set; }

        public Modular()
        {
            Temperatures = new AsyncObservableCollection<HeaderItem>(false);
            // The header text is looked up once here, so it stays in the language active at
            // construction.
            Temperatures.Add(new HeaderItem(LanguageService.GetString("Value"), LanguageService.GetString("Status")));
            PDs = new AsyncObservableCollection<HeaderItem>(false);
            PDs.Add(new HeaderItem(LanguageService.GetString("Value"), LanguageService.GetString("Status")));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read once into a local, and ?. skips raising the event when nobody
        /// subscribes.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class MainModular : Modular
    {
        private bool isQBH;
        private bool isLock;
        private bool isVoltageAlarm;
        private bool isFaultOutputOpen;
        private string alarmCode;

        public bool IsQBH
        {
            get => isQBH;
            set
            {
                // Comparing first keeps repeated writes of the same state from raising
                // PropertyChanged.
                if (value != isQBH)
                {
                    isQBH = value;
                    OnPropertyChanged("IsQBH");
                }
            }
        }

        public bool IsLock
        {
            get => isLock;
            set
            {
                if (value != isLock)
                {
                    isLock = value;
                    OnPropertyChanged("IsLock");
                }
            }
        }

        public bool IsVoltageAlarm
        {
            get => isVoltageAlarm;
            set
            {
                if (value != isVoltageAlarm)
                {
                    isVoltageAlarm = value;
                    OnPropertyChanged("IsVoltageAlarm");
                }
            }
        }

        public bool IsFaultOutputOpen
        {
            get => isFaultOutputOpen;
            set
            {
                if (value != isFaultOutputOpen)
                {
                    isFaultOutputOpen = value;
                    OnPropertyChanged("IsFaultOutputOpen");
                }
            }
        }

        public string AlarmCode
        {
            get => alarmCode;
            set
            {
                if (value != alarmCode)
                {
                    alarmCode = value;
                    OnPropertyChanged("AlarmCode");
                }
            }
        }

        /// <summary>
        /// Lets outside code raise PropertyChanged for any name; the string must match a bound
        /// property name exactly or nothing updates.
        /// </summary>
        public void UpDateProperty(string property)
        {
            OnPropertyChanged(property);
        }
    }

    public class SubModular : Modular
    {
        public AsyncObservableCollection<HeaderItem> Currents { get; set; }

        private int index;
        public int Index
        {
            get => index;
            set
            {
                if (value != index)
                {
                    index = value;
                    OnPropertyChanged("Index");
                }
            }
        }

        /// <summary>
        /// The base Modular constructor runs first, so a SubModular also starts with header rows in
        /// Temperatures and PDs.
        /// </summary>
        public SubModular(int index)
        {
            Currents = new AsyncObservableCollection<HeaderItem>(false);
            Currents.Add(new HeaderItem(LanguageService.GetString("Value"), LanguageService.GetString("Status")));
            // Assigned to the field, not the property, so no notification is raised during
            // construction.
            this.index = index;
        }
    }

    public class HeaderItem : INotifyPropertyChanged
    {
        private string factor;
        private string status;

        public string Factor
        {
            get => factor;
            set
            {
                // String != compares contents, so the same text in a new string object does not
                // notify.
                if (value != factor)
                {
                    factor = value;
                    OnPropertyChanged("Factor");
                }
            }
        }

        public string Status
        {
            get => status;
            set
            {
                if (value != status)
                {
                    status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Writes the fields directly, so building a row raises no PropertyChanged.
        /// </summary>
        public HeaderItem(string fac, string sta)
        {
            factor = fac;
            status = sta;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A reading row that also keeps the name of the value it shows, e.g. "PD3".
    /// </summary>
    public class Item : HeaderItem
    {
        public string Name { get; set; }

        public Item(string fac, string sta, string name) : base(fac, sta)
        {
            Name = name;
        }
    }
}
