using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Tobii.EyeX.Interaction.Tray.Controls;
using Tobii.EyeX.Interaction.Tray.Oob;
using Tobii.EyeX.Interaction.Tray.ViewModels;
using Tobii.EyeX.Interaction.UI.Common.Controls;
using Tobii.EyeX.Interaction.UI.Common.Utils;

namespace Tobii.EyeX.Interaction.Tray.Views
{
	/// <summary>
	/// Interaction logic for GamesAndAppsView.xaml
	/// </summary>
	public partial class GamesAndAppsView
	{
		public GamesAndAppsView(ICultureHelper cultureHelper)
		{
            // Set before InitializeComponent, so a FlowDirection in the XAML would override it.
            string culture = Thread.CurrentThread.CurrentUICulture.Name;
            FlowDirection = cultureHelper.GetTextFlowDirectionForCulture(culture);
            InitializeComponent();
		}

		/// <summary>
		/// Hands the extension of the row whose button was clicked to the view model.
		/// </summary>
		private void ExtensionButton_OnClick(object sender, RoutedEventArgs e)
		{
			((GamesAndAppsViewModel)DataContext).ExecuteExtensionListItem((ExtensionsListItemViewModel)((FrameworkElement)sender).DataContext);
		}
	}
}
