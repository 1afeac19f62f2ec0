/*
 * Hands out fresh ITimer instances: a dispatcher-thread timer or a thread-pool timer.
 */
namespace Tobii.EyeX.Interaction.Tray.Timers
{
    public class TimerFactory : ITimerFactory
    {
        public ITimer CreateDispatcherTimer() => 
            new DispatcherTimer();

        public ITimer CreateSystemTimer() =>
            new SystemTimer();
    }
}
