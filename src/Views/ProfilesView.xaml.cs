using System.Threading;
using System.Windows;
using Tobii.EyeX.Interaction.UI.Common.Utils;

namespace Tobii.EyeX.Interaction.Tray.Views
{
    public partial class ProfilesView
    {
        public ProfilesView(ICultureHelper cultureHelper)
        {
            string cultureName = Thread.CurrentThread.CurrentUICulture.Name;
            // Flow direction follows the current UI culture and is set before the XAML content
            // loads.
            FlowDirection = cultureHelper.GetTextFlowDirectionForCulture(cultureName);
            InitializeComponent();
        }
    }
}
