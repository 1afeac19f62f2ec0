/*
 * Which eyes are present: both, left only, right only, or none.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayEdi
{
    public enum EyeConfiguration
    {
        Both,
        Left,
        Right,
        None
    }
}
