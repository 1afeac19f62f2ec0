/*
 * Bindable view model for the first OOB step, with a visibility flag and a settable async delegate
 * that runs the next part of the flow.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Tray.Oob
{
    public delegate Task RunNextPartOfOobFlowAction();

    public interface IOobFirstStepViewModel : INotifyPropertyChanged
    {
        void ShowOrBringToFront();
        RunNextPartOfOobFlowAction RunNextPartOfOobFlowAction { set; get; }
        bool Visible { get; }
    }
}
