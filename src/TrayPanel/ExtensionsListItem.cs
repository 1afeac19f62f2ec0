/*
 * Holds the display data for one extension entry: name, install, download and image paths, and
 * flags for featured, installed and beta. FullPath is derived rather than stored, and is rebuilt
 * whenever InstallPath is set, by combining it with the executable path.
 */
using System;
using System.IO;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    [System.Runtime.InteropServices.Guid("E4BF59AB-B03C-44C9-A1F5-36F5D3BC1975")]
    public class ExtensionsListItem
    {
        private string _executablePath;
        private string _installPath;

        public string Name { get; }

        public string InstallPath
        {
            get { return _installPath; }
            // The setter recomputes FullPath each time, so the two never drift apart.
            internal set
            {
                _installPath = value;
                UpdateFullPath();
            }
        }
        public string FullPath { get; private set; }
        public string DownloadPath { get; }
        public string ImagePath { get; }
        public string ImageResourceString { get; }

        public bool IsAlwaysFeatured { get; }
        public bool IsInstalled { get; }
        public bool IsBeta { get; }

        /// <summary>
        /// True exactly when the extension is not installed.
        /// </summary>
        public bool ShowDownloadButton
        {
            get { return !IsInstalled; }
        }

        public ExtensionsListItem(string name, string installPath, string executablePath, string downloadPath = null, string imagePath = null, string imageResourceString = null, bool isAlwaysFeatured = false, bool isInstalled = true, bool isBeta = false)
        {
            // When the name is empty and any of the install, executable or download paths is also
            // empty, the error is logged and the constructor returns early, leaving every property
            // at its default.
            if (name.IsNullOrEmpty() && (installPath.IsNullOrEmpty() || executablePath.IsNullOrEmpty() || downloadPath.IsNullOrEmpty()))
            {
                this.LogError($"Extension UI could not load extension due to missing info: name={name}, installPath={installPath}, executablePath={executablePath} or downloadPath={downloadPath}.");
                return;
            }
            Name = name;
            // This must be assigned before InstallPath, because that setter calls UpdateFullPath,
            // which reads _executablePath; in the reverse order FullPath would come out null.
            _executablePath = executablePath;
            // A null install path becomes empty, so FullPath ends up null rather than failing in
            // Path.Combine.
            InstallPath = installPath ?? string.Empty;
            DownloadPath = downloadPath;
            ImagePath = imagePath;
            ImageResourceString = imageResourceString;

            IsAlwaysFeatured = isAlwaysFeatured;

            IsBeta = isBeta;

            IsInstalled = isInstalled;
        }

        private void UpdateFullPath()
        {
            // FullPath is null if either part is empty; otherwise the relative executable name is
            // joined to the install folder with the platform's separator.
            FullPath = InstallPath.IsNullOrEmpty() || _executablePath.IsNullOrEmpty() ? null : Path.Combine(InstallPath, _executablePath);
        }
    }
}
