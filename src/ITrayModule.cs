/*
 * Run and Halt lifecycle shared by the tray modules whose interfaces extend it.
 */
namespace Tobii.EyeX.Interaction.Tray
{
    public interface ITrayModule
    {
        void Run();
        void Halt();
    }
}
