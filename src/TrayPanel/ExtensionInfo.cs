/*
 * Plain data holder for one extension: its display text, where its executable, install folder,
 * download and image are found, and flags for featured, installed and beta status.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public class ExtensionInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string ExecutablePath { get; set; }

        public string InstallPath { get; set; }

        public string DownloadPath { get; set; }

        public string ImagePath { get; set; }

        public string ImageResourceString { get; set; }

        public bool IsAlwaysFeatured { get; set; }

        public bool IsInstalled { get; set; }

        public bool IsBeta { get; set; }
    }
}
