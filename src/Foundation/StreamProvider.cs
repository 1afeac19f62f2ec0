/*
 * Wraps a GlobalDataStreamAgent behind IStreamProvider, so callers pick a stream by method name
 * instead of passing data modes. It offers an eye position stream, two fixation streams (Sensitive
 * and Slow) and two gaze point streams (Unfiltered and LightlyFiltered).
 */
namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;

    public class StreamProvider : IStreamProvider
    {
        private readonly GlobalDataStreamAgent _streamAgent;

        public StreamProvider(GlobalDataStreamAgent streamAgent)
        {
            _streamAgent = streamAgent;
        }

        /// <summary>
        /// Every method forwards its enabled flag, which defaults to true, and returns whatever the
        /// agent creates. This class keeps no reference to the streams.
        /// </summary>
        public EyePositionStream CreateEyePositionStream(bool enabled = true)
        {
            return _streamAgent.CreateEyePositionStream(enabled);
        }

        public FixationDataStream CreateSensitiveFixationStream(bool enabled = true)
        {
            return _streamAgent.CreateFixationDataStream(FixationDataMode.Sensitive, enabled);
        }

        public FixationDataStream CreateSlowFixationStream(bool enabled = true)
        {
            return _streamAgent.CreateFixationDataStream(FixationDataMode.Slow, enabled);
        }

        public GazePointDataStream CreateUnfilteredDataStream(bool enabled = true)
        {
            return _streamAgent.CreateGazePointDataStream(GazePointDataMode.Unfiltered, enabled);
        }

        public GazePointDataStream CreateLightlyFilteredDataStream(bool enabled = true)
        {
            return _streamAgent.CreateGazePointDataStream(GazePointDataMode.LightlyFiltered, enabled);
        }
    }
}
