/*
 * Reports whether the installed EULA is accepted and where it is, and accepts it.
 */
namespace Tobii.EyeX.Interaction.Tray.Oob
{
    public interface IEulaManager
    {
        bool IsInstalledEulaAccepted { get; }
        string InstalledEulaPath { get; }
        void AcceptEula();
    }
}
