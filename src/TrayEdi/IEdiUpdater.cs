/*
 * Starts and stops updating, with an optional badge, clears a cache, and reports which eyes an
 * icon image contains.
 */
using System.Drawing;

namespace Tobii.EyeX.Interaction.Tray.TrayEdi
{
    public interface IEdiUpdater
    {
        void StartUpdating(bool addBadge);
        void StopUpdating();
        void Halt();
        void ClearCache();
        bool TryGetEyePairFromImage(Icon imageIcon, out bool hasRightEye, out bool hasleftEye);
    }
}
