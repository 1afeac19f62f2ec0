/*
 * Code-behind for the simulated tray state view, which only loads its XAML markup.
 */
namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public partial class SimulatedTrayStateView
    {
        public SimulatedTrayStateView()
        {
            InitializeComponent();
        }
    }
}
