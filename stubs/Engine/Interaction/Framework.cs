// Stand-in for the eye-tracking engine client library (Tobii.Interaction.Framework): result codes,
// action types and stream data modes the tray names.
namespace Tobii.Interaction.Framework
{
    public enum ResultCode
    {
        Ok,
        Unknown
    }

    public enum ActionType
    {
        Activate,
        ActivationModeOn,
        ActivationModeOff
    }

    public enum FixationDataMode
    {
        Sensitive,
        Slow
    }

    public enum GazePointDataMode
    {
        Unfiltered,
        LightlyFiltered
    }
}
