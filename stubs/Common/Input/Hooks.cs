// Stand-in for the maker's global mouse and keyboard hooks (Tobii.Common.Input.Mouse / .Keyboard /
// .EventArguments). Plain: no OS hook is installed, so Register and Unregister do nothing and the
// events are never raised.
namespace Tobii.Common.Input.EventArguments
{
    using System;
    using Tobii.Common.Mathematics;

    public class KeyboardEventData
    {
        public VirtualKey Key { get; set; }
        public bool IsAltKeyDown { get; set; }
        public bool IsCtrlKeyDown { get; set; }
        public bool IsShiftKeyDown { get; set; }
        public bool IsLeftWinKeyDown { get; set; }
        public bool IsRightWinKeyDown { get; set; }
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(KeyboardEventData data)
        {
            Data = data;
        }

        public KeyboardEventData Data { get; }
    }

    public class MouseEventData
    {
        public Vector2 CurrentPositionPx { get; set; }
    }

    public class MouseButtonEventArgs : EventArgs
    {
        public MouseButtonEventArgs(MouseEventData data)
        {
            Data = data;
        }

        public MouseEventData Data { get; }
    }
}

namespace Tobii.Common.Input.Keyboard
{
    using System;
    using Tobii.Common.Input.EventArguments;

    public interface IKeyboard
    {
        event EventHandler<KeyEventArgs> KeyDown;
        event EventHandler<KeyEventArgs> KeyUp;
        void Register();
        void Unregister();
    }

    public class Keyboard : IKeyboard
    {
        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler<KeyEventArgs> KeyUp;

        public void Register()
        {
        }

        public void Unregister()
        {
        }
    }
}

namespace Tobii.Common.Input.Mouse
{
    using System;
    using Tobii.Common.Input.EventArguments;

    public interface IMouse
    {
        event EventHandler<MouseButtonEventArgs> MouseDown;
        event EventHandler<MouseButtonEventArgs> MouseUp;
        void Register();
        void Unregister();
    }

    public class Mouse : IMouse
    {
        public event EventHandler<MouseButtonEventArgs> MouseDown;
        public event EventHandler<MouseButtonEventArgs> MouseUp;

        public void Register()
        {
        }

        public void Unregister()
        {
        }
    }
}
