/*
 * Creates tray icons from fixed media paths and keeps each one, keyed by image and badge flag, so
 * repeated requests return the same Icon instance. Disposal and ClearCache destroy the native
 * handles of all cached icons.
 */
using Tobii.EyeX.Common;
using System.Collections.Generic;
using System.Drawing;

namespace Tobii.EyeX.Interaction.Tray.TrayIcon
{
    /// <summary>
    /// Caches one icon per image and badge flag so each is created only once.
    /// </summary>
    public class TrayIconRepository : DisposableBase, ITrayIconRepository
    {
        private readonly Dictionary<(TrayIconImage, bool), Icon> _iconCache = new Dictionary<(TrayIconImage, bool), Icon>();
        private readonly Dictionary<TrayIconImage, string> _iconPaths 
            = new Dictionary<TrayIconImage, string>
        {
            { TrayIconImage.Attentive, "/Media/Tray/Attentive.png"},
            { TrayIconImage.TobiiApp, "/Media/Tray/App.ico"},
            { TrayIconImage.Greeting, "/Media/Tray/Hello.png"},
            { TrayIconImage.NoGaze, "/Media/Tray/NoGaze.png"}

        };

        protected override void DisposeManagedResources()
        {
            foreach (var cacheContent in _iconCache)
            {
                TrayIconUtils.DestroyIcon(cacheContent.Value.Handle);
                cacheContent.Value.Dispose();
            }
        }

        public Icon GetIconFor(TrayIconImage trayIconImage, bool addBadge)
        {
            // HACK: Prevent the DeleteObject crash in TrayIconUtils.
            if (_iconCache.ContainsKey((trayIconImage, addBadge)))
            {
                // The returned instance is shared; the repository destroys it on ClearCache or
                // disposal.
                return _iconCache[(trayIconImage, addBadge)];
            }

            // An image without an entry in _iconPaths throws KeyNotFoundException here.
            var icon = TrayIconUtils.CreateIcon(_iconPaths[trayIconImage], addBadge);
            _iconCache.Add((trayIconImage, addBadge), icon);
            return icon;
        }

        public void ClearCache()
        {
            // Handles are destroyed before the entries are removed, so a later GetIconFor builds a
            // new icon instead of returning a destroyed one.
            DisposeManagedResources();
            _iconCache.Clear();
        }
    }
}
