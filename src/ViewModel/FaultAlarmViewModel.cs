namespace SolteZo.ViewModel
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// A fault alarm (or, with IsWarning, a warning) shown to the user.
    /// </summary>
    internal class FaultAlarmViewModel
    {
        /// <summary>
        /// The texts of the alarms on screen.
        /// </summary>
        static readonly HashSet<string> showing = new HashSet<string>();

        public bool IsWarning { get; set; }

        public string FaultInfomation { get; set; }

        /// <summary>
        /// The task ends when the alarm is dismissed. While an alarm with the same text is on
        /// screen, no second one is opened.
        /// </summary>
        public async Task ShowDialog()
        {
            lock (showing)
            {
                if (!showing.Add(FaultInfomation))
                {
                    return;
                }
            }
            try
            {
                await AsyncAction.ShowMessageAsync(FaultInfomation, IsWarning ? "Tip" : "Fault");
            }
            finally
            {
                lock (showing)
                {
                    showing.Remove(FaultInfomation);
                }
            }
        }
    }
}
