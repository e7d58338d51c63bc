/*
 * Modal OK/Cancel dialog whose buttons set DialogResult and then close the window.
 */
using System.Windows;
using System.Windows.Controls;
using SolteZo.Language;

namespace SolteZo.View
{
    /// <summary>
    /// ConfirmDlg.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmDlg : Window
    {
        public ConfirmDlg()
        {
            InitializeComponent();

            // ForceCursor makes the cancel button's own Cursor win over any cursor set on elements
            // inside it.
            btn_Cancel.ForceCursor = true;
        }

        private void Button_OK(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
