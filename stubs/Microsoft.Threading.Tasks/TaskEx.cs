// Stands in for TaskEx of Microsoft.Bcl.Async (assembly Microsoft.Threading.Tasks): only the calls src makes,
// handed on to Task.Run / Task.Delay of .NET 4.5+.
namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task Run(Action action) { return Task.Run(action); }

        public static Task Delay(int millisecondsDelay) { return Task.Delay(millisecondsDelay); }
    }
}

