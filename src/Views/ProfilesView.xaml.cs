/*
 * Code-behind for the profiles list. It sets the text flow direction from the current UI culture
 * before building the XAML. It forwards each row's click, delete and undo-delete buttons to the
 * view model, passing either the row's profile item or that item's FullName.
 */
using System.Threading;
using System.Windows;
using Tobii.EyeX.Interaction.Tray.TrayPanel.CalibrationProfile;
using Tobii.EyeX.Interaction.Tray.ViewModels;
using Tobii.EyeX.Interaction.UI.Common.Utils;

namespace Tobii.EyeX.Interaction.Tray.Views
{
    public partial class ProfilesView
    {
        public ProfilesView(ICultureHelper cultureHelper)
        {
            string cultureName = Thread.CurrentThread.CurrentUICulture.Name;
            // The helper maps the current thread's UI culture name to a left-to-right or
            // right-to-left flow.
            FlowDirection = cultureHelper.GetTextFlowDirectionForCulture(cultureName);
            InitializeComponent();
        }

        private ProfilesViewModel ViewModel => (ProfilesViewModel)DataContext;

        /// <summary>
        /// The profile of the row whose button was clicked.
        /// </summary>
        private static CalibrationProfileListItem Profile(object sender) => (CalibrationProfileListItem)((FrameworkElement)sender).DataContext;

        private void ProfileItem_OnClick(object sender, RoutedEventArgs e) => ViewModel.ClickProfileItem(Profile(sender));

        private void DeleteProfile_OnClick(object sender, RoutedEventArgs e) => ViewModel.DeleteProfile(Profile(sender).FullName);

        private void UndoDeleteProfile_OnClick(object sender, RoutedEventArgs e) => ViewModel.UndoDeleteProfile(Profile(sender).FullName);
    }
}
