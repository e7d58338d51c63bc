/*
 * Code-behind of the main window, which keeps one MainViewModel as its data context, and every
 * handler here works through it. The constructor builds 40 red-light check boxes in code. Each box
 * is bound one way to an indexed view-model list for its checked state and to another for its
 * visibility, and it reports clicks back with its module number. The other handlers pass a click
 * or a selection straight to one view-model method. Where the method wants a bool, they turn the
 * check box's nullable state into one. Closing the window closes the view model, and nothing here
 * cancels the close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using SolteZo.View;
using SolteZo.ViewModel;

namespace SolteZo
{
    /// <summary>
    /// The main window: every control hands on to MainViewModel.
    /// </summary>
    internal partial class MainWindow : Window
    {
        /// <summary>
        /// The same instance is the DataContext and the target of every handler, and it is handed
        /// to the after-sales dialog, so all of them share one connection state.
        /// </summary>
        private readonly MainViewModel vm;

        public MainWindow()
        {
            InitializeComponent();
            // This runs after InitializeComponent, so RedLightPanel and the window's XAML
            // resources exist before the loop below uses them.
            DataContext = vm = new MainViewModel();
            // One red-light box per module (1 to 40), shown only for the modules the laser has.
            for (int i = 1; i < 41; i++)
            {
                // Tag keeps the module number as a string, for example "7" for i = 7, and the
                // click handler reads it back from there rather than from the loop variable.
                CheckBox box = new CheckBox { Content = i.ToString(), Tag = i.ToString() };
                // OneWay means a click never writes IsRedLight_Checked[i] itself; the view model
                // receives the click below and the box shows whatever state the list then holds.
                box.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsRedLight_Checked[" + i + "]") { Mode = BindingMode.OneWay });
                box.SetBinding(VisibilityProperty, new Binding("IsMod_Visibility[" + i + "]")
                {
                    Converter = (IValueConverter)FindResource("BoolToVisibleConverter"),
                    ConverterParameter = "true"
                });
                // When Click fires, the box has already toggled, so IsChecked carries the new
                // state, passed on still nullable.
                box.Click += (sender, e) => vm.SetRedLight_Checked((string)((CheckBox)sender).Tag, ((CheckBox)sender).IsChecked);
                RedLightPanel.Children.Add(box);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // e.Cancel is never set, so the window closes whatever Close does.
            vm.Close();
        }

        private void Uart_Click(object sender, RoutedEventArgs e)
        {
            vm.SetUart();
        }

        private void Network_Click(object sender, RoutedEventArgs e)
        {
            vm.SetTCPServer();
        }

        private void ConnectLaser_Click(object sender, RoutedEventArgs e)
        {
            vm.ConnectSelectedLaser();
        }

        private void Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            vm.ChangeLanguage();
        }

        private void SetPower_Click(object sender, RoutedEventArgs e)
        {
            vm.SetPower();
        }

        private void SetFrequency_Click(object sender, RoutedEventArgs e)
        {
            vm.SetFrequency();
        }

        private void SetDutyCycle_Click(object sender, RoutedEventArgs e)
        {
            vm.SetDutyCycle();
        }

        private void SetBiasCurrent_Click(object sender, RoutedEventArgs e)
        {
            vm.SetBiaCurrent();
        }

        private void ModuleControl_Click(object sender, RoutedEventArgs e)
        {
            // Comparing with true turns null (an indeterminate box) into false; the handlers below
            // do the same.
            vm.ModuleControlChange(((CheckBox)sender).IsChecked == true);
        }

        private void EnableControl_Click(object sender, RoutedEventArgs e)
        {
            vm.EnableControlChange(((CheckBox)sender).IsChecked == true);
        }

        private void PowerControl_Click(object sender, RoutedEventArgs e)
        {
            vm.PowerControlChange(((CheckBox)sender).IsChecked == true);
        }

        private void OffsetControl_Click(object sender, RoutedEventArgs e)
        {
            vm.OffsetControlChange(((CheckBox)sender).IsChecked == true);
        }

        private void RedLight_Click(object sender, RoutedEventArgs e)
        {
            vm.RedLightChange(((CheckBox)sender).IsChecked == true);
        }

        private void RedLightAll_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other check-box handlers, this passes IsChecked as it is, so a null state
            // reaches the view model as null.
            vm.SetRedLight_AllChecked(((CheckBox)sender).IsChecked);
        }

        private void OpenDevice_Click(object sender, RoutedEventArgs e)
        {
            vm.AsyncOpenOrCloseDevice();
        }

        private void Emission_Click(object sender, RoutedEventArgs e)
        {
            // The command is chosen from the state before the call: with the laser open it is
            // "Stop", otherwise "Emit". It is set first so that it is in place when OpenCloseLaser
            // runs.
            vm.LightCommand = vm.IsLaserOpen ? "Stop" : "Emit";
            vm.OpenCloseLaser();
        }

        private void Password_Click(object sender, RoutedEventArgs e)
        {
            vm.SetSecretWindowShow();
        }

        private void Segment_Click(object sender, RoutedEventArgs e)
        {
            // The window is passed as the owner for anything the view model opens; false selects
            // the plain segment action and true the reference one.
            vm.Segmentcontrol(this, false);
        }

        private void SegmentReference_Click(object sender, RoutedEventArgs e)
        {
            vm.Segmentcontrol(this, true);
        }

        private void AfterSales_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks here until the dialog closes, and Owner keeps the dialog above the
            // main window.
            new AfterSalesDiagnosisWindow(vm) { Owner = this }.ShowDialog();
        }

        private void ReadAbsoluteTime_Click(object sender, RoutedEventArgs e)
        {
            vm.ReadAbsoluteTime();
        }

        private void ReadOutlightTime_Click(object sender, RoutedEventArgs e)
        {
            vm.ReadUserTotalOutlightTime();
        }

        private void FreeCommand_Click(object sender, RoutedEventArgs e)
        {
            vm.SendFreeCommand();
        }

        private void SystemFault_Click(object sender, RoutedEventArgs e)
        {
            vm.SystemFault();
        }

        private void LightPathFault_Click(object sender, RoutedEventArgs e)
        {
            // Only this fault handler forwards the event's sender and arguments to the view model.
            vm.AsyncShowLightPathFaultMessage(sender, e);
        }

        private void TemFault_Click(object sender, RoutedEventArgs e)
        {
            vm.AsyncShowTemFaultMessage();
        }

        private void CurrentFault_Click(object sender, RoutedEventArgs e)
        {
            vm.CurrentFault();
        }

        private void VoltageFault_Click(object sender, RoutedEventArgs e)
        {
            vm.AsyncShowVoltageFaultMessage();
        }

        private void CommunicationFault_Click(object sender, RoutedEventArgs e)
        {
            vm.AsyncShowCommunicationFaultMessage();
        }

        private void UseFault_Click(object sender, RoutedEventArgs e)
        {
            vm.AsyncShowUseFaultMessage();
        }
    }
}
