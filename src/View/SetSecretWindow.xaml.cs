/*
 * Shows a password dialog and gives its view model a back reference through mWindow, so the view
 * model can close the window by calling Accept. The confirm button asks the view model to read the
 * password, and closing the window by any route calls the view model's Close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SolteZo.ViewModel;

namespace SolteZo.View
{
    /// <summary>
    /// SetSecretWindow.xaml 的交互逻辑
    /// </summary>
    internal partial class SetSecretWindow : Window
    {
        SetSecretWindowViewModel SetSecretWindowVM;
        public SetSecretWindow(SetSecretWindowViewModel vm)
        {
            InitializeComponent();
            this.DataContext = SetSecretWindowVM = vm;
            SetSecretWindowVM.mWindow = this;
        }

        /// <summary>
        /// The laser accepted the password.
        /// </summary>
        public virtual void Accept()
        {
            Close();
        }

        //确认关闭密码保护
        private void PasswordConfirm_Click(object sender, RoutedEventArgs e)
        {
            SetSecretWindowVM.GetPassword();
        }

        /// <summary>
        /// 窗体关闭的时候，清除子窗体的资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            SetSecretWindowVM.Close();
        }
    }
}
