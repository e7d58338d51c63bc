/*
 * Window that asks for a password to unlock a module reported as temperature locked. It shows the
 * lock message, serial number, time and version, then listens to ProtocolGetEvent on the given
 * ProtocolManager. Confirm sends WTHUNLOCK with the module index and the typed password. A reply
 * of E0 or E1 shows a password error; any other reply unsubscribes and closes the window.
 * Window_Closed removes the handler on every close.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SolteZo.Model;
using SolteZo.Language;

namespace SolteZo.View
{
    /// <summary>
    /// 制冷器锁定窗口界面
    /// </summary>
    internal partial class TEMPLockWindow : Window
    {
        private ProtocolManager mProtocolManager;
        private int iIndex;

        internal TEMPLockWindow(ProtocolManager pm,string sn,string timestr,string version,int index)
        {
            iIndex = index;
            InitializeComponent();
            textBlock.Text = LanguageService.GetString("Laser Lock Tips");
            // iIndex is set before this line, so the module number appears in the lock message,
            // for example the Modular text followed by 4 for index 4.
            textBlock.Text += "\r\n" + string.Format("({0}{1} {2}！)", LanguageService.GetString("Modular"), iIndex, LanguageService.GetString("Temperature locked")); 
            SNText.Text = sn;
            TimeText.Text = timestr;
            VersionText.Text = version;
            if (pm != null)
            {
                mProtocolManager = pm;
                // Without a ProtocolManager the window still opens, but Confirm does nothing and
                // only Cancel closes it.
                mProtocolManager.mProtocol.ProtocolGetEvent += MProtocol_ProtocolGetEvent;
            }
        }

        /// <summary>
        /// Raised by the protocol layer while the UI thread may be waiting for the reply, so every
        /// UI change is handed to it with Dispatcher.BeginInvoke.
        /// </summary>
        private void MProtocol_ProtocolGetEvent(ProtocolItem obj)
        {
            // The space after WTHUNLOCK keeps this handler to replies for this command; all other
            // protocol traffic is ignored.
            if (obj.para.Contains("WTHUNLOCK "))
            {
                if (obj.value.Equals("E0") || obj.value.Equals("E1"))
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        tips.Text = LanguageService.GetString("Password is Error");
                    }));
                    return;
                }
                // Detaches before the close is queued, so further replies are not handled.
                // Window_Closed's second removal has no effect.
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
                // Example: index 1 and password 1234 send "WTHUNLOCK 1 1234" followed by CR LF.
                mProtocolManager.SendCommand("WTHUNLOCK " + iIndex + " " + UnlockPassword.Text + "\r\n");
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs on every close path, including Cancel and the title bar, so the protocol event
            // no longer keeps a handler for this window.
            if (mProtocolManager != null)
            {
                mProtocolManager.mProtocol.ProtocolGetEvent -= MProtocol_ProtocolGetEvent;
            }
        }
    }
}
