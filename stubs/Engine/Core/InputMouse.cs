// Stand-in for the interaction platform's mouse hook factory (Tobii.EyeX.Interaction.Core.Input.Mouse):
// creates a global mouse hook (the common input library's stand-in, Tobii.Common.Input.Mouse.Mouse)
// for an event source.
namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    using Tobii.Common.Input.Mouse;

    public enum EventSourceType
    {
        EyeXInteractionTray
    }

    public interface IMouseFactory
    {
        IMouse Create(EventSourceType eventSourceType);
    }

    public class MouseFactory : IMouseFactory
    {
        public IMouse Create(EventSourceType eventSourceType)
        {
            return new Tobii.Common.Input.Mouse.Mouse();
        }
    }
}
