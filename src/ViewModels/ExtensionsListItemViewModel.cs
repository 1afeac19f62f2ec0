/*
 * Data holder for one entry in an extensions list: its text, what to launch and how, install,
 * beta, badge and enabled flags, and one derived flag.
 */
namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    public class ExtensionsListItemViewModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ButtonText { get; set; }
        public GamesPanelExecutionType ExecutionType { get; set; }
        public string PathToExecute { get; set; }
        public string Arguments { get; set; }
        public bool IsInstalled { get; set; }
        public bool IsBeta { get; set; }
        public bool IsBadged { get; set; }
        public string Ticket { get; set; }
        public bool IsEnabled { get; set; }
        public string StatisticsKey { get; set; }

        /// <summary>
        /// True only for a beta entry that is not enabled; it is recomputed on each read and raises
        /// no change notification.
        /// </summary>
        public bool ShowBetaModeHint
        {
            get
            {
                return IsBeta && !IsEnabled;
            }
        }
    }
}
