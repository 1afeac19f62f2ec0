/*
 * Remembers whether the OOB flow has run, with a method that marks it as run.
 */
namespace Tobii.EyeX.Interaction.Tray.Oob
{
    public interface IOobInfoStorage
    {
        bool HasRunOob { get; }
        void SetHasRunOob();
    }
}
