/*
 * Creates two kinds of timer, dispatcher and system, behind the one ITimer contract.
 */
namespace Tobii.EyeX.Interaction.Tray.Timers
{
    public interface ITimerFactory
    {
        ITimer CreateDispatcherTimer();
        ITimer CreateSystemTimer();
    }
}
