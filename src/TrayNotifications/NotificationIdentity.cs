/*
 * Kinds of notification; None is zero and marks no identity.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public enum NotificationIdentity
    {
        None = 0,
        AutoUpdaterFault,
        UpdateFound,
        DuplicatedDisplay,
        Voucher,
        PreSetupMessage,
        ExternalMessage,
    }
}
