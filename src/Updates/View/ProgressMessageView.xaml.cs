/*
 * WPF window bound to a ProgressMessageViewModel. Create builds the view model from text and flags
 * and passes it to the constructor, which sets it as the DataContext. SetAutoClose hides the close
 * button and closes the window after a delay; the click handlers minimize the window, close it, or
 * open a hyperlink.
 */
using Tobii.EyeX.Interaction.Tray.Updates.ViewModel;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Tobii.EyeX.Interaction.Tray.Updates.View
{
    /// <summary>
    /// Interaction logic for ProgressMessageView.xaml
    /// </summary>
    public partial class ProgressMessageView : Window
    {
        public ProgressMessageView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the XAML is loaded before the data
        /// context is set.
        /// </summary>
        public ProgressMessageView(ProgressMessageViewModel viewModel) : this()
        {
            this.ProgressMessageViewModel = viewModel;
            this.DataContext = viewModel;
        }

        public static ProgressMessageView Create(string headerText, string title, bool showSpinner, string bodyRow1 = "",
            string bodyRow2 = "", bool showCloseButton = true)
        {
            // Spinner and CloseButton are set after the view model's constructor and override its
            // defaults; OkButton stays false.
            return new ProgressMessageView(new ProgressMessageViewModel(headerText, title, bodyRow1, bodyRow2)
            {
                Spinner = showSpinner, CloseButton = showCloseButton
            });
        }

        public ProgressMessageViewModel ProgressMessageViewModel { get; }

        // Calling this function will close the ProgressMessage Window after set time
        public void SetAutoClose(TimeSpan span)
        {
            // Must be called on the UI thread, because the DispatcherTimer ticks on the dispatcher
            // of the thread that creates it.
            this.ProgressMessageViewModel.CloseButton = false;
            var timer = new DispatcherTimer();
            timer.Interval = span;
            timer.Tick += (sender, args) =>
            {
                // Stopping first makes the timer fire only once.
                timer.Stop();
                this.Close();
            };
            timer.Start();
        }

        private void MinimizeButtonClicked(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Opens the link's absolute URI through the shell; if starting fails, the error is
                // swallowed and the event stays unhandled.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch
            {
                // Ignore
            }

        }

    }
}
