/*
 * A window that the user can drag with the left mouse button. Pressing Escape or any other close
 * request hides the window instead of closing it, so the same instance can be shown again.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Tobii.EyeX.Interaction.Tray.Views
{
    /// <summary>
    /// Interaction logic for BlackBarsView.xaml
    /// </summary>
    public partial class BlackBarsView
    {
        public BlackBarsView()
        {
            InitializeComponent();
            KeyUp += OnKeyUp;
            MouseDown += OnMouseDown;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (mouseButtonEventArgs.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs.Key == Key.Escape)
            {
                Close();    
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling turns every close into a hide, including the Close call from the Escape
            // handler, so the window object stays usable for a later Show.
            e.Cancel = true;
            Hide();
        }
    }
}
