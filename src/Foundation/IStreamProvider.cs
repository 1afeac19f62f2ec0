/*
 * Factory contract for Interaction data streams: eye position, two fixation variants and two gaze
 * point variants. Each takes an enabled flag that defaults to true.
 */
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    public interface IStreamProvider
    {
        EyePositionStream CreateEyePositionStream(bool enabled = true);
        FixationDataStream CreateSensitiveFixationStream(bool enabled = true);
        FixationDataStream CreateSlowFixationStream(bool enabled = true);
        GazePointDataStream CreateUnfilteredDataStream(bool enabled = true);
        GazePointDataStream CreateLightlyFilteredDataStream(bool enabled = true);
    }
}
