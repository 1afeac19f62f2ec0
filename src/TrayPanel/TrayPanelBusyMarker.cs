/*
 * Marks a tray screen busy for the lifetime of a using block. The constructor sets Busy, can show
 * the wait cursor, and overrides the owner's CanDismissSubViewOnClick. Dispose puts all three
 * back.
 */
using System;
using System.Windows.Input;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public class TrayPanelBusyMarker : IDisposable
    {
        private readonly Cursor _previousCursor;
        private readonly BaseTrayPanelScreen _extendedScreen;
        private readonly bool _prevCanDismissSubViewOnClickForOwner;

        public TrayPanelBusyMarker(BaseTrayPanelScreen extendedScreen, bool showCursorMouse = true, bool canDismissViewWithClickOnOwner = true)
        {
            _extendedScreen = extendedScreen;
            _extendedScreen.Busy = true;

            if (_extendedScreen.Owner != null)
            {
                _prevCanDismissSubViewOnClickForOwner = _extendedScreen.Owner.CanDismissSubViewOnClick;
                _extendedScreen.Owner.CanDismissSubViewOnClick = canDismissViewWithClickOnOwner;
            }
            // The cursor is saved even when it is not overridden, so Dispose writes back exactly
            // the value that was there.
            _previousCursor = Mouse.OverrideCursor;
            if (showCursorMouse)
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
            _extendedScreen.Busy = false;
            // Owner is read again here, so the saved flag is restored only if an owner still
            // exists at dispose time.
            if (_extendedScreen.Owner != null)
            {
                _extendedScreen.Owner.CanDismissSubViewOnClick = _prevCanDismissSubViewOnClickForOwner;
            }
        }


    }
}
