// Stand-in for the maker's RunnableBase (reached by GazeTraceManager through
// Tobii.EyeX.Common.Extensions): a base class with Run/Halt that call OnRun/OnHalt once per change
// and keep IsRunning.
namespace Tobii.EyeX.Common.Extensions
{
    public abstract class RunnableBase
    {
        private readonly object _runLock = new object();

        public bool IsRunning { get; protected set; }

        /// <summary>Calls OnRun unless already running.</summary>
        public void Run()
        {
            lock (_runLock)
            {
                if (IsRunning)
                {
                    return;
                }
                OnRun();
                IsRunning = true;
            }
        }

        /// <summary>Calls OnHalt if running.</summary>
        public void Halt()
        {
            lock (_runLock)
            {
                if (!IsRunning)
                {
                    return;
                }
                OnHalt();
                IsRunning = false;
            }
        }

        protected abstract void OnRun();

        protected abstract void OnHalt();
    }
}
