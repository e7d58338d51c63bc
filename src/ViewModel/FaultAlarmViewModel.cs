namespace SolteZo.ViewModel
{
    using System.Threading.Tasks;

    /// <summary>
    /// A fault alarm (or, with IsWarning, a warning) shown to the user.
    /// </summary>
    internal class FaultAlarmViewModel
    {
        public bool IsWarning { get; set; }

        public string FaultInfomation { get; set; }

        /// <summary>
        /// The task ends when the alarm is dismissed.
        /// </summary>
        public Task ShowDialog()
        {
            return AsyncAction.ShowMessageAsync(FaultInfomation, IsWarning ? "Tip" : "Fault");
        }
    }
}
