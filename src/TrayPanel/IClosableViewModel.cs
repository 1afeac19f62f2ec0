/*
 * View model that hides its window asynchronously, hides its topmost view and hit-tests a point.
 */
using System.Threading.Tasks;
using Tobii.Common.Mathematics;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public interface IClosableViewModel
    {
        Task HideWindow();
        void HideTopMostView();
        bool IsHit(Vector2 point);
    }
}
