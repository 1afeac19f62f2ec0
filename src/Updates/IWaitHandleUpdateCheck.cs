/*
 * Minimal start and stop contract for an update check.
 */
namespace Tobii.EyeX.Interaction.Tray.Updates
{
    public interface IWaitHandleUpdateCheck
    {
        void Stop();
        void Start();
    }
}
