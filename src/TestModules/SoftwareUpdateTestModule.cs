/*
 * Exposes the software update window to an integration test harness through the flow's simulation
 * members. Clicks and state queries are both gated on the flow's IsRunning flag and its current
 * page. Unknown item ids raise an IntegrationException with ItemIdNotExisting.
 */
using Tobii.Common.Logging;
using Tobii.EyeX.Integration.Framework;
using Tobii.EyeX.Interaction.Tray.Updates.Flow;
using Tobii.EyeX.Interaction.Tray.Updates.ViewModel;

namespace Tobii.EyeX.Interaction.Tray.TestModules
{
    public class SoftwareUpdateTestModule : ITestModule
    {
        private readonly ISoftwareUpdateFlow _softwareUpdateFlow;

        public SoftwareUpdateTestModule(ISoftwareUpdateFlow softwareUpdateFlow)
        {
            _softwareUpdateFlow = softwareUpdateFlow;
        }

        public void Dispose()
        {
        }

        public void ClickItem(string item)
        {            
            // Only the install button can be clicked; the close button reports a state but has no
            // click.
            if (item != IntegrationIds.SoftwareUpdate_InstallButton)
            {
                throw new IntegrationException(Result.ItemIdNotExisting);
            }

            // Accepting is valid only while the window is open on the approve page, the same point
            // where the install button reports Enabled.
            if (!_softwareUpdateFlow.IsRunning || _softwareUpdateFlow.CurrentPage != UpdatePage.ApproveUpdates)
            {
                throw new IntegrationException(Result.NotPossibleInCurrentState);
            }

            // Raises the view model's accept event, which the flow handles by starting the
            // install.
            _softwareUpdateFlow.SimulateAccept();
        }

        public string GetTestModuleState(string item)
        {
            string value;
            if (item == IntegrationIds.SoftwareUpdate_InstallButton)
            {
                value = _softwareUpdateFlow.IsRunning && _softwareUpdateFlow.CurrentPage == UpdatePage.ApproveUpdates
                    ? IntegrationIds.ButtonState_Enabled
                    : IntegrationIds.ButtonState_NotAvailable;
            }
            else if (item == IntegrationIds.SoftwareUpdate_CloseButton)
            {
                // Enabled on the approve and completed pages, matching the view model's close
                // command condition; NotAvailable on other pages or when no flow is running.
                value = _softwareUpdateFlow.IsRunning &&
                        (_softwareUpdateFlow.CurrentPage == UpdatePage.Completed ||
                         _softwareUpdateFlow.CurrentPage == UpdatePage.ApproveUpdates)
                    ? IntegrationIds.ButtonState_Enabled
                    : IntegrationIds.ButtonState_NotAvailable;
            }
            else
            {
                throw new IntegrationException(Result.ItemIdNotExisting);
            }
            this.LogInfo(string.Format("Get test module state of item {0} gave result {1}, current page {2}", item, value, _softwareUpdateFlow.CurrentPage));
            return value;
        }

        public string TestModuleId
        {
            get { return IntegrationIds.TestModuleId_SoftwareUpdate; }
        }
    }
}
