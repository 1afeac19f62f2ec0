/*
 * Builds terminators that kill every running process with a given name. Each terminator pairs a
 * name lookup through the process manager with an inner killer that ends one process by id. The id
 * that callers pass to Stop is therefore not used.
 */
using System.Diagnostics;
using System.Linq;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core.Processes;
using Tobii.EyeX.ProcessRunner.Termination;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class ProcessTerminatorFactory : IProcessTerminatorFactory
    {
        private const string EyeXEngineProcessName = "Tobii.EyeX.Engine";
        private const string EyeXInteractionProcessName = "Tobii.EyeX.Interaction";

        private readonly IProcessManager _processManager;

        public ProcessTerminatorFactory(IProcessManager processManager)
        {
            _processManager = processManager;
        }

        public IEyeXProcessTerminator CreateEngineTerminator()
        {
            return CreateFor(EyeXEngineProcessName);
        }

        public IEyeXProcessTerminator CreateInteractionTerminator()
        {
            return CreateFor(EyeXInteractionProcessName);
        }

        public IEyeXProcessTerminator CreateFor(string processName)
        {
            return new ProcessTerminatorWrapper(new GenericProcessTerminator(), processName, _processManager);
        }

        private class ProcessTerminatorWrapper : IEyeXProcessTerminator
        {
            private readonly IEyeXProcessTerminator _inner;
            private readonly string _processName;
            private readonly IProcessManager _processManager;

            public ProcessTerminatorWrapper(IEyeXProcessTerminator inner, string processName, IProcessManager processManager)
            {
                _inner = inner;
                _processName = processName;
                _processManager = processManager;
            }

            /// <summary>
            /// The processId argument is ignored; ids come from the name lookup. When
            /// TryGetProcessByName reports no match, nothing happens.
            /// </summary>
            public void Stop(int processId)
            {
                IProcess[] processInfos;
                if (_processManager.TryGetProcessByName(_processName, out processInfos))
                {
                    foreach (var matchingProcessId in processInfos.Select(p => p.Id))
                    {
                        _inner.Stop(matchingProcessId);
                    }
                }
            }
        }

        private class GenericProcessTerminator : IEyeXProcessTerminator
        {
            public void Stop(int processId)
            {
                // Kill is called on a Process looked up by id; the using disposes only this
                // Process object afterwards.
                using var p = Process.GetProcessById(processId);
                this.LogInfo($"Stopping process '{p.ProcessName}' ({p.Id})");
                p.Kill();
            }
        }
    }
}
