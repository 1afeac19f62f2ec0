/*
 * Positions and animates the tray panel window at the bottom corner of the desktop work area. Once
 * loaded, the view subscribes to the view model's show, hide and resize events. Showing measures
 * the work area and taskbar in device-independent units, sizes and places the window, then grows
 * and fades in the panel container. Hiding shrinks and fades it out unless the view model's
 * ScreenBounds is empty. After either animation the view model is told through
 * HandleShowWindowCompleted or HandleHideWindowCompleted.
 */
namespace Tobii.EyeX.Interaction.Tray.Views
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media.Animation;
    using Common;
    using Common.Extensions;
    using Common.Utils;
    using TrayPanel;
    using UI.Common.Utils;
    using Utils;
    using ViewModels;

    public partial class TrayPanelView
    {
        private readonly INativeWindowUtils _nativeWindowUtils;
        private readonly ITrayPositionManager _trayPositionManager;
        /// <summary>
        /// Work-area size (X is width, Y is height) and origin, refreshed by SetupScreenBounds on
        /// every show.
        /// </summary>
        private Point _screenBoundsWidthHeightDiu;
        private Point _screenBoundsLeftTopDiu;
        /// <summary>
        /// Taskbar size and origin, converted from pixels, used to tell a horizontal bar from a
        /// vertical one.
        /// </summary>
        private Point _taskBarWidthHeightDiu;
        private Point _taskBarLeftTopDiu;
        private TrayPanelViewModel _viewModel;
        private Thickness _trayPanelMarginFromBottomRight;

        public TrayPanelView(INativeWindowUtils nativeWindowUtils, ITrayPositionManager trayPositionManager, ICultureHelper cultureHelper)
        {
            _nativeWindowUtils = nativeWindowUtils;
            _trayPositionManager = trayPositionManager;
            InitializeComponent();
            Loaded += OnLoaded;

            // The extended style is added once the native window exists; WS_EX_TOOLWINDOW keeps
            // the window off the taskbar and out of Alt+Tab.
            SourceInitialized += (sender, args) => this.AddWindowStyles(WindowStyles.WS_EX_TOOLWINDOW);

            string cultureName = Thread.CurrentThread.CurrentUICulture.Name;
            FlowDirection = cultureHelper.GetTextFlowDirectionForCulture(cultureName);
            
            // The container starts hidden and is made visible only after the show animation has
            // begun at zero opacity.
            TrayPanelContainer.Visibility = Visibility.Hidden;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close request is cancelled so the same window can be shown again; hiding goes
            // through HideTrayPanel instead.
            e.Cancel = true;
            base.OnClosing(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as TrayPanelViewModel;

            _viewModel.ShowTrayPanel += ViewModelOnShowTrayPanel;
            _viewModel.HideTrayPanel += ViewModelOnHideTrayPanel;
            _viewModel.ResizeTrayPanel += ViewModelOnResizeTrayPanel;

            // The first show happens on load, without waiting for a ShowTrayPanel event.
            ShowWindow();
        }

        private void ViewModelOnResizeTrayPanel(object sender, EventArgs eventArgs)
        {
            // Re-anchors the window to the work-area bottom before the container takes the new
            // height.
            SetWindowSizeAndPosition();
            TrayPanelContainer.Height = _viewModel.WindowHeight;
        }

        private void ViewModelOnHideTrayPanel(object sender, EventArgs eventArgs)
        {
            // An empty ScreenBounds rectangle skips the animation: the window hides at once and
            // the view model is notified immediately.
            if (_viewModel.ScreenBounds == default(Rect))
            {
                Hide();
                _viewModel.HandleHideWindowCompleted();
            }
            else
            {
                FadeHideTrayPanelView(this);
            }
        }

        private void ViewModelOnShowTrayPanel(object sender, EventArgs eventArgs)
        {
            ShowWindow();
        }

        /// <summary>
        /// The message board control's ClickButton hands the board item it shows to the view model.
        /// </summary>
        private void MessageBoard_OnClickButton(object sender, RoutedEventArgs e)
        {
            // The as-cast passes null if the clicked element's DataContext is not a board item.
            _viewModel.ClickTrayPanelMessageBoardButton(((FrameworkElement)sender).DataContext as TrayPanelMessageBoardItem);
        }

        private void ShowWindow()
        {
            // Bounds must be measured before the margins are derived from them, and the container
            // reset to zero height and opacity before the fade-in.
            SetupScreenBounds();
            SetupInitialValues();
            FadeShowTrayPanelView(this);
        }

        private void SetupScreenBounds()
        {
            var workArea = SystemParameters.WorkArea;
            _screenBoundsWidthHeightDiu = new Point(workArea.Width, workArea.Height);
            _screenBoundsLeftTopDiu = new Point(workArea.Left, workArea.Top);
            
            var taskBarRectangle = _nativeWindowUtils.GetTaskBarBounds();
            _taskBarWidthHeightDiu = ScreenManager.PixelsToDiu(this, new Point(taskBarRectangle.Width, taskBarRectangle.Height));
            _taskBarLeftTopDiu = ScreenManager.PixelsToDiu(this, new Point(taskBarRectangle.Left, taskBarRectangle.Top));
        }

        private void SetupInitialValues()
        {
            // A taskbar wider than tall counts as horizontal. For example, with a 1920x40 bar
            // whose top differs from the work area's top, the bottom margin becomes 40; otherwise
            // all margins are zero. The Double.Epsilon test amounts to exact equality.
            if (_taskBarWidthHeightDiu.X > _taskBarWidthHeightDiu.Y)
            {
                if (Math.Abs(_taskBarLeftTopDiu.Y - _screenBoundsLeftTopDiu.Y) <= Double.Epsilon)
                {
                    _trayPanelMarginFromBottomRight = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    _trayPanelMarginFromBottomRight = new Thickness(0, 0, 0, _taskBarWidthHeightDiu.Y);
                }
            }
            else
            {
                // A vertical taskbar gets the same test on the left edges, and its width (e.g. 60)
                // becomes the right margin.
                if (Math.Abs(_taskBarLeftTopDiu.X - _screenBoundsLeftTopDiu.X) <= Double.Epsilon)
                {
                    _trayPanelMarginFromBottomRight = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    _trayPanelMarginFromBottomRight = new Thickness(0, 0, _taskBarWidthHeightDiu.X, 0);
                }
            }

            TrayPanelContainer.Height =  0;
            TrayPanelContainer.Opacity = 0;
            
            SetWindowSizeAndPosition();
        }

        private void SetWindowSizeAndPosition()
        {
            // Size is read from the view model on every call, so ResizeTrayPanel picks up new
            // dimensions.
            Width = _viewModel.WindowWidth;
            Height = _viewModel.WindowHeight;

            // BottomLeft pins the window to the work area's left edge; any other position aligns
            // its right edge instead. For example, left 0, width 1920 and window width 400 give
            // Left 1520.
            if (_trayPositionManager.GeTrayPosition() == TrayPosition.BottomLeft)
            {
                Left = _screenBoundsLeftTopDiu.X;
            }
            else
            {
                Left = _screenBoundsLeftTopDiu.X + _screenBoundsWidthHeightDiu.X - _viewModel.WindowWidth;
            }
            
            var workArea = SystemParameters.WorkArea;
            Top = (workArea.Height) - Height;
            // The window's bottom meets the work area's bottom: bottom 1040 and height 600 give
            // Top 440.
            Top = workArea.Bottom - Height;
        }

        private void FadeShowTrayPanelView(Window window)
        {
            this.LogInfo($"Play animation to show tray panel. TrayPanelContainer Height: {TrayPanelContainer.ActualHeight} Opacity: {TrayPanelContainer.Opacity}");

            window.Show();
            
            // The container grows from 85% to 100% of WindowHeight (510 to 600 for 600) over 250
            // ms, easing out. Opacity rises from its current 0 to 1 in 100 ms.
            var startHeight = _viewModel.WindowHeight * 0.85d;
            var stopHeight = _viewModel.WindowHeight;
            var sb = new Storyboard();
            var heightAnimation = new DoubleAnimation(startHeight, stopHeight, TimeSpan.FromMilliseconds(250))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            
            var opacityAnimation = new DoubleAnimation(1, TimeSpan.FromMilliseconds(100));

            AddAnimation(sb, opacityAnimation, TrayPanelContainer, OpacityProperty);
            AddAnimation(sb, heightAnimation, TrayPanelContainer, HeightProperty);
            // The animations are detached and removed so that direct Height and Opacity
            // assignments take effect. The final values are then set explicitly, since
            // FillBehavior.Stop drops the animated ones.
            sb.Completed += (sender, args) =>
            {
                Storyboard.SetTarget(heightAnimation, null);
                Storyboard.SetTarget(opacityAnimation, null);
                sb.Remove();

                TrayPanelContainer.Height = stopHeight;
                TrayPanelContainer.Opacity = 1.0;
                _viewModel.HandleShowWindowCompleted();
            };
            
            sb.FillBehavior = FillBehavior.Stop;
            sb.Begin();
            
            TrayPanelContainer.Visibility = Visibility.Visible;
        }

        private void FadeHideTrayPanelView(Window window)
        {
            var sb = new Storyboard();
            var startHeight = _viewModel.WindowHeight;
            // Hiding reverses the growth, shrinking from 100% to 85% over 250 ms, while opacity
            // fades to 0 between 100 ms and 200 ms.
            var stopHeight = _viewModel.WindowHeight * 0.85d;
            var heightAnimation = new DoubleAnimation(startHeight, stopHeight, TimeSpan.FromMilliseconds(250))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            var opacityAnimation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(100))
            {
                BeginTime = TimeSpan.FromMilliseconds(100)
            };
            
            AddAnimation(sb, opacityAnimation, TrayPanelContainer, OpacityProperty);
            AddAnimation(sb, heightAnimation, TrayPanelContainer, HeightProperty);

            sb.Completed += async (sender, args) =>
            {
                Storyboard.SetTarget(heightAnimation, null);
                Storyboard.SetTarget(opacityAnimation, null);
                sb.Remove();

                TrayPanelContainer.Height = stopHeight;
                TrayPanelContainer.Opacity = 0.0;

                // Another 250 ms passes before the view model is notified. ConfigureAwait(true)
                // resumes on the UI thread that owns the controls.
                await Task.Delay(250).ConfigureAwait(true);

                _viewModel.HandleHideWindowCompleted();

                this.LogInfo($"On hiding animation completed. TrayPanelContainer Height: {TrayPanelContainer.ActualHeight} Opacity: {TrayPanelContainer.Opacity}");
                // Hide is queued on the application dispatcher at Input priority rather than
                // called directly.
                await Application.Current.Dispatcher.InvokeAsync(window.Hide, System.Windows.Threading.DispatcherPriority.Input);
            };
            
            sb.FillBehavior = FillBehavior.Stop;
            sb.Begin();
        }

        private void AddAnimation(Storyboard storyboard, Timeline animation, DependencyObject target, DependencyProperty property)
        {
            // Attaches one timeline to the storyboard and binds it to the given element and
            // property.
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));
        }
    }
}
