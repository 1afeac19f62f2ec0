/*
 * Shows the WPF wait cursor while an instance lives: construction saves the current override
 * cursor and sets Wait, and Dispose restores the saved cursor.
 */
using System;
using System.Windows.Input;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class WaitingMarker : IDisposable
    {
        private readonly Cursor _previousCursor;
       
        public WaitingMarker() 
        {
            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }
    }
}
