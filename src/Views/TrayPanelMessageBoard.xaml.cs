using System.Windows;
using System.Windows.Controls;

namespace Tobii.EyeX.Interaction.Tray.Views
{
    /// <summary>
    /// Interaction logic for TrayPanelMessageBoard.xaml
    /// </summary>
    public partial class TrayPanelMessageBoard : UserControl
    {
        public TrayPanelMessageBoard()
        {
            InitializeComponent();
        }


        // Create a custom routed event by first registering a RoutedEventID

        // This event uses the bubbling routing strategy

        // Provide CLR accessors for the event

        public event RoutedEventHandler ClickButton
        {
            add { AddHandler(ClickButtonEvent, value); }
            remove { RemoveHandler(ClickButtonEvent, value); }
        }

        /// <summary>
        /// Re-raises the inner button's click as ClickButton with this control as source, so
        /// parents need not know the button.
        /// </summary>
        void Button_OnClick(object sender, RoutedEventArgs e)
        {
            // invokes the event
            var newEventArgs = new RoutedEventArgs(ClickButtonEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Bubbling lets any ancestor handle ClickButton through the ClickButton accessor or
        /// AddHandler.
        /// </summary>
        public static readonly RoutedEvent ClickButtonEvent = EventManager.RegisterRoutedEvent(
            "ClickButton", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TrayPanelMessageBoard));
    }
}
