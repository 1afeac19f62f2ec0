/*
 * Feedback window that calls Reset on its SendFeedbackViewModel data context each time it becomes
 * visible.
 */
using System.Windows;
using Tobii.EyeX.Interaction.Tray.ViewModels;

namespace Tobii.EyeX.Interaction.Tray.Views
{
    /// <summary>
    /// Interaction logic for SendFeedbackView.xaml
    /// </summary>
    public partial class SendFeedbackView : Window
    {

        public SendFeedbackView()
        {
            InitializeComponent();
            IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var vm = DataContext as SendFeedbackViewModel;
            // NewValue is true only on the change to visible; any other data context type is
            // ignored.
            if (vm != null && (bool)dependencyPropertyChangedEventArgs.NewValue)
            { 
                vm.Reset();
            }

        }

    }
}
