/*
 * How a games panel entry runs: file path, intro, product overview, voucher or web.
 */
namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    public enum GamesPanelExecutionType
    {
        FilePath,
        Intro,
        ProductOverview,
        Voucher,
        Web
    }
}
