/*
 * Modal yes/no dialog that shows the text passed to the constructor. Confirm sets DialogResult to
 * true and Cancel sets it to false; when the window was opened with ShowDialog, setting
 * DialogResult also closes it.
 */
using System.Windows;
using System.Windows.Controls;
using SolteZo.Language;

namespace SolteZo.View
{
    /// <summary>
    /// CautionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CautionWindow : Window
    {
        public CautionWindow(string content)
        {
            InitializeComponent();
            textBlock.Text = content; 
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
