/*
 * Routes integration-test commands for two item ids to the injected application manager: ClickItem
 * starts the matching application, and GetTestModuleState returns that application's current state
 * as text. Both methods compare the id by string equality against the two IntegrationIds
 * constants. Any other id throws IntegrationException with ItemIdNotExisting.
 */
using Tobii.Common.Logging;
using Tobii.EyeX.Integration.Framework;
using Tobii.EyeX.Interaction.Tray.Applications;

namespace Tobii.EyeX.Interaction.Tray.TestModules
{
    /// <summary>
    /// Test hook for the applications the tray keeps running: a click starts the engine or the
    /// interaction, and the state is the application state the tray sees.
    /// </summary>
    public class TrayApplicationTestModule : ITestModule
    {
        private readonly IApplicationManager _applicationManager;

        public TrayApplicationTestModule(IApplicationManager applicationManager)
        {
            _applicationManager = applicationManager;
        }

        public void ClickItem(string item)
        {
            // The log line is written before the id is checked, so an unknown id is still logged
            // ahead of the exception.
            this.LogInfo("IntegrationTests: ClickItem " + item);
            if (item == IntegrationIds.TrayApplication_Engine)
            {
                _applicationManager.StartEyeXEngine();
            }
            else if (item == IntegrationIds.TrayApplication_Interaction)
            {
                _applicationManager.StartEyeXInteraction();
            }
            else
            {
                throw new IntegrationException(Result.ItemIdNotExisting);
            }
        }

        public string GetTestModuleState(string item)
        {
            this.LogInfo("IntegrationTests: GetTestModuleState of " + item);
            if (item == IntegrationIds.TrayApplication_Engine)
            {
                // The state is returned through ToString, so the caller gets its text form rather
                // than the value itself.
                return _applicationManager.EyeXEngineState.ToString();
            }

            if (item == IntegrationIds.TrayApplication_Interaction)
            {
                return _applicationManager.EyeXInteractionState.ToString();
            }

            throw new IntegrationException(Result.ItemIdNotExisting);
        }

        public string TestModuleId { get { return IntegrationIds.TestModuleId_TrayApplication; } }
        /// <summary>
        /// The body is empty because this module holds nothing to release. The application manager
        /// came in through the constructor, so it is left to whoever supplied it.
        /// </summary>
        public void Dispose() { }
    }
}
