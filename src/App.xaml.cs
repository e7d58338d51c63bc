using System.Net;
using System.Windows;
using System.Windows.Media;
using SolteZo.Theme;

namespace SolteZo
{
    /// <summary>
    /// The start: shared state of the connection and the brushes of the current theme.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Address of the laser chosen for the TCP server link; IPAddress.None while none is chosen.
        /// </summary>
        public static IPAddress gConnecttedIp = IPAddress.None;
        public static int gSubDeviceCount = 0;
        /// <summary>
        /// Set while a laser is connected, so that commands wait for their replies.
        /// </summary>
        public static bool IsHeartBegin = false;
        public static bool gIsLaserConnect = false;
        public static bool IsMuti = false;

        public static Brush ButtonBackground { get { return ThemeService.GetBrush("ButtonBackground"); } }
        public static Brush SwitchForeground { get { return ThemeService.GetBrush("SwitchForeground"); } }
        public static Brush FaultForeground { get { return ThemeService.GetBrush("FaultForeground"); } }
        public static Brush StatusForeground { get { return ThemeService.GetBrush("StatusForeground"); } }
    }
}
