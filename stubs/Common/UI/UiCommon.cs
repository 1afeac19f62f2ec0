// Stand-ins for the maker's UI helper library (Tobii.EyeX.Interaction.UI.Common.Utils / .Controls):
// ITaskBarInformation/TaskBarInformation (which screen edge the taskbar is on, from the primary
// screen's work area), ICultureHelper/CultureHelper (right-to-left from .NET culture data),
// DesignTimeHelper, ScreenManager.PixelsToDiu, WindowStyles and AddWindowStyles (user32 on Windows).
namespace Tobii.EyeX.Interaction.UI.Common.Utils
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using Tobii.EyeX.Common.Utils;
    using Tobii.EyeX.Interaction.Core.Win32;

    public interface ITaskBarInformation
    {
        TaskBarPosition GetTaskBarPosition();
    }

    public class TaskBarInformation : ITaskBarInformation
    {
        /// <summary>
        /// The edge of the primary screen that is not work area. When the whole screen is work area
        /// (an auto-hidden taskbar), Bottom, where Windows puts the taskbar unless moved.
        /// </summary>
        public TaskBarPosition GetTaskBarPosition()
        {
            TaskBarGeometry.GetTaskBarBounds(out var edge);
            switch (edge)
            {
                case TaskBarGeometry.Edge.Left:
                    return TaskBarPosition.Left;
                case TaskBarGeometry.Edge.Top:
                    return TaskBarPosition.Top;
                case TaskBarGeometry.Edge.Right:
                    return TaskBarPosition.Right;
                default:
                    return TaskBarPosition.Bottom;
            }
        }
    }

    public interface ICultureHelper
    {
        bool IsOslanguageRightToLeft();
        CultureFlowDirection GetTextFlowDirectionForCulture(string cultureName);
    }

    /// <summary>
    /// The text direction of a culture. Converts implicitly to WPF's FlowDirection, which is what the
    /// callers assign and compare it with. It is its own type so that ICultureHelper and CultureHelper
    /// carry no WPF type in their signatures: the container registers them, and under Mono (no
    /// PresentationCore) a WPF type in a virtual method's signature would stop the type from loading.
    /// </summary>
    public struct CultureFlowDirection
    {
        public CultureFlowDirection(bool isRightToLeft)
        {
            IsRightToLeft = isRightToLeft;
        }

        public bool IsRightToLeft { get; }

        public static implicit operator FlowDirection(CultureFlowDirection direction)
        {
            return direction.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }
    }

    public class CultureHelper : ICultureHelper
    {
        /// <summary>Whether the OS's own UI language is written right to left.</summary>
        public bool IsOslanguageRightToLeft()
        {
            return CultureInfo.InstalledUICulture.TextInfo.IsRightToLeft;
        }

        /// <summary>Right to left for a right-to-left culture; left to right otherwise or for an unknown name.</summary>
        public CultureFlowDirection GetTextFlowDirectionForCulture(string cultureName)
        {
            try
            {
                return new CultureFlowDirection(CultureInfo.GetCultureInfo(cultureName ?? string.Empty).TextInfo.IsRightToLeft);
            }
            catch (CultureNotFoundException)
            {
                return new CultureFlowDirection(false);
            }
        }
    }

    public static class DesignTimeHelper
    {
        /// <summary>Runs the action in a XAML designer; anywhere else throws InvalidOperationException.</summary>
        public static void ExecuteIfDesignTimeAndThrowIfNot(Action action)
        {
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                throw new InvalidOperationException("This constructor is for the designer only.");
            }
            action();
        }
    }

    public static class ScreenManager
    {
        /// <summary>
        /// Converts a point in device pixels to device-independent units for the screen the visual is
        /// shown on. A visual that is not shown yet has no DPI, so the point comes back unchanged.
        /// </summary>
        public static Point PixelsToDiu(Visual visual, Point pixels)
        {
            var source = PresentationSource.FromVisual(visual);
            if (source?.CompositionTarget == null)
            {
                return pixels;
            }
            return source.CompositionTarget.TransformFromDevice.Transform(pixels);
        }
    }

    /// <summary>Extended window styles (GWL_EXSTYLE), values as Windows defines them.</summary>
    [Flags]
    public enum WindowStyles : uint
    {
        WS_EX_TOOLWINDOW = 0x00000080
    }

    public static class WindowStyleExtensions
    {
        /// <summary>Adds extended styles to a window that has its native handle. Does nothing off Windows.</summary>
        public static void AddWindowStyles(this Window window, WindowStyles styles)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            const int GWL_EXSTYLE = -20;
            var handle = new WindowInteropHelper(window).Handle;
            var current = NativeMethods.GetWindowLong(handle, GWL_EXSTYLE);
            NativeMethods.SetWindowLong(handle, GWL_EXSTYLE, current | (int)styles);
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll", SetLastError = true)]
            public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        }
    }
}

namespace Tobii.EyeX.Interaction.UI.Common.Controls
{
    // GamesAndAppsView imports this namespace but uses nothing from it; this marker only makes the
    // namespace exist in the stand-in assembly.
    internal static class NamespaceMarker
    {
    }
}
