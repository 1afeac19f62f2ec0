/*
 * Chooses the tray panel's corner from the taskbar position and the OS text direction; the text
 * direction is read once, in the constructor.
 */
using System;
using System.Windows;

using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.UI.Common.Utils;

using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class TrayPositionManager : ITrayPositionManager
    {
        private readonly ITaskBarInformation _taskBarInformation;
        private readonly FlowDirection _osFlowDirecion;

        public TrayPositionManager(ITaskBarInformation taskBarInformation, ICultureHelper cultureHelper)
        {
            _taskBarInformation = taskBarInformation;
            _osFlowDirecion = cultureHelper.IsOslanguageRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        public TrayPosition GeTrayPosition()
        {
            try
            {
                TaskBarPosition taskBarPosition = _taskBarInformation.GetTaskBarPosition();
                // && binds tighter than ||, so the result is BottomLeft when the taskbar is on the
                // left, or when the OS is right-to-left and the taskbar is anywhere but the right.
                // Example: right-to-left with a bottom taskbar gives BottomLeft, while
                // left-to-right with a bottom taskbar gives BottomRight, as does any failure to
                // read the position.
                if ( _osFlowDirecion == FlowDirection.RightToLeft && 
                    taskBarPosition != TaskBarPosition.Right ||
                    taskBarPosition == TaskBarPosition.Left)
                {
                    return TrayPosition.BottomLeft;
                } 
            }
            catch (Exception e)
            {
                this.LogDebug("Can't read TaskBarPosition: " + e.Message);
            }

            return TrayPosition.BottomRight;
        }
    }
}
