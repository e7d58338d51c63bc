/*
 * Dialog window that uses the main view model as its DataContext and passes each button to it:
 * saving present info, reading fault info, and the fault output action after a yes from a
 * localized confirmation box.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SolteZo.ViewModel;
using SolteZo.Language;

namespace SolteZo.View
{
    /// <summary>
    /// AfterSalesDiagnosisWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AfterSalesDiagnosisWindow : Window
    {
        MainViewModel VM;

        internal AfterSalesDiagnosisWindow(MainViewModel vm)
        {
            InitializeComponent();
            // DataContext and VM are the same object, so the bindings and the click handlers act
            // on one view model.
            this.DataContext = VM = vm;
        }

        private void SavePresentInfo_Click(object sender, RoutedEventArgs e)
        {
            VM.SavePresentInfo();
        }

        private void ReadFaultInfo_Click(object sender, RoutedEventArgs e)
        {
            VM.ReadFaultInfo();
        }

        private void FaultOutputOpen_Click(object sender, RoutedEventArgs e)
        {
            // UpDateProperty runs before the question is asked, so this call happens even when the
            // user answers no.
            VM.UpDateProperty("IsFaultOutputOpen");
            if (MessageBoxEx.Show(LanguageService.GetString("Are you sure you want to adjust the faulty output"), LanguageService.GetString("Tips"), true) == true)
            {
                VM.FaultOutputOpen();
            }
        }
    }
}
