using System.Text.RegularExpressions;
using SolteZo.Model;
using SolteZo.ViewModel;

namespace SolteZo.View
{
    /// <summary>
    /// The licence check before emission, on the password window. It closes as soon as it is
    /// shown while time remains, or while the main licence is forever and no sub licence is
    /// reported; otherwise the user enters the password (WPWD, or WKEY for a sub licence) and the
    /// laser decides. ShowDialog returns true only when the check passed.
    /// </summary>
    internal class CheckAuthorityWindow : SetSecretWindow
    {
        public CheckAuthorityWindow(ProtocolManager pm, string sn, string time, string remainDays, string softVersion, bool isSubSecret, bool mainForever)
            : base(new SetSecretWindowViewModel(pm, sn, time, remainDays, softVersion, isSubSecret) { isMainSecretForever = mainForever })
        {
            // remainDays is "<n><Days>" or "hh:mm" on the last day, of the sub licence when
            // isSubSecret; any non-zero digit means time remains.
            if ((mainForever && !isSubSecret) || Regex.IsMatch(remainDays, "[1-9]"))
            {
                Loaded += (sender, e) => Accept();
            }
        }

        /// <summary>
        /// The check passed: ShowDialog returns true.
        /// </summary>
        public override void Accept()
        {
            DialogResult = true;
        }
    }
}
