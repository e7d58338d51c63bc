/*
 * Window that asks for a password to unlock a module reported as PD locked. It shows the lock
 * message, serial number, time and version, then subscribes to ProtocolGetEvent on the given
 * ProtocolManager. Confirm sends WPDUNLOCK with the module index and the typed password. A reply
 * of E0 or E1 shows a password error; any other reply unsubscribes and closes the window. Closing
 * by any route unsubscribes again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolteZo.Model;
using SolteZo.Language;

namespace SolteZo.View
{
    /// <summary>
    /// 光电探测锁定窗口界面
    /// </summary>
    internal partial class PDLockWindow : Window
    {
        private ProtocolManager mProtocolManager;
        private int iIndex;

        internal PDLockWindow(ProtocolManager pm, string sn, string timestr, string version, int index)
        {
            //InitializeComponent()方法是之前定义的界面，必须要有；
            //注意执行的顺序
            iIndex = index;
            InitializeComponent();
            textBlock.Text = LanguageService.GetString("Laser Lock Tips");
            // Example: with index 3, the second line is the localized Modular text, then 3, a
            // space, the localized PD locked text, all in parentheses.
            textBlock.Text += "\r\n" + string.Format("({0}{1} {2}！)", LanguageService.GetString("Modular"), iIndex, LanguageService.GetString("PD locked"));
            SNText.Text = sn;
            TimeText.Text = timestr;
            VersionText.Text = version;
            if (pm != null)
            {
                mProtocolManager = pm;
                // The handler stays attached until an accepted reply or until the window closes.
                // With a null pm nothing is subscribed, and Confirm sends nothing.
                mProtocolManager.mProtocol.ProtocolGetEvent += MProtocol_ProtocolGetEvent;
            }
        }

        /// <summary>
        /// Replies arrive from the protocol layer while the UI thread may be waiting for them, so UI
        /// updates are handed to it with Dispatcher.BeginInvoke.
        /// </summary>
        private void MProtocol_ProtocolGetEvent(ProtocolItem obj)
        {
            // Replies are matched on para containing the command word with its trailing space, so
            // replies to other commands pass through untouched.
            if (obj.para.Contains("WPDUNLOCK "))
            {
                if (obj.value.Equals("E0") || obj.value.Equals("E1"))
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        tips.Text = LanguageService.GetString("Password is Error");
                    }));
                    return;
                }
                // Unsubscribes before the close is queued, so a later reply cannot queue a second
                // Close. Window_Closed removes the handler again, and removing a handler that is
                // not attached has no effect.
                mProtocolManager.mProtocol.ProtocolGetEvent -= MProtocol_ProtocolGetEvent;
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Close();
                }));
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            if (mProtocolManager != null)
            {
                // Example: index 2 and password abc send "WPDUNLOCK 2 abc" followed by CR LF. The
                // password text goes out exactly as typed.
                mProtocolManager.SendCommand("WPDUNLOCK " + iIndex + " " + UnlockPassword.Text + "\r\n");
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // this就指向了此对象PDLockWindow
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (mProtocolManager != null)
            {
                mProtocolManager.mProtocol.ProtocolGetEvent -= MProtocol_ProtocolGetEvent;
            }
        }
    }
}
