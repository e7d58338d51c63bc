using System.ComponentModel;
using System.Windows.Input;

namespace SolteZo.ViewModel
{
    /// <summary>
    /// One bindable menu entry that pairs header text with the command it runs and a selection
    /// flag. Only IsSelect notifies, so changes to the header or command after construction are not
    /// pushed to the UI.
    /// </summary>
    public class Menuitem : INotifyPropertyChanged
    {
        public string ItemHeader { get; set; }
        public ICommand ItemCommand { get; set; }

        /// <summary>
        /// The field is public; writing it directly bypasses the PropertyChanged notification.
        /// </summary>
        public bool isSelect;
        public bool IsSelect
        {
            get => isSelect;
            set
            {
                if (value != isSelect)
                {
                    isSelect = value;
                    OnPropertyChanged("IsSelect");
                }
            }
        }

        public Menuitem(string header, ICommand command, bool isselect)
        {
            ItemHeader = header;
            ItemCommand = command;
            // Goes through the setter, but no handler can be attached yet, so nothing is notified.
            IsSelect = isselect;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
