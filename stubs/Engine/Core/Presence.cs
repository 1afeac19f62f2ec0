// Stand-in for the interaction platform's presence and gaze providers
// (Tobii.EyeX.Interaction.Core.Presence, .Gaze): user presence from the engine state on the engine
// context, and eye position samples from the data stream agent's eye position stream. Each delivers
// only what the engine sets or the stream delivers (no device feeds the stream here).
namespace Tobii.EyeX.Interaction.Core.Presence
{
    using System;
    using Tobii.EyeX.Interaction.Foundation.States;
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    public enum UserPresence
    {
        Unknown,
        Present,
        PresentAtDesktop,
        NotPresent
    }

    public interface IPresenceAggregator
    {
        /// <summary>Raised with the user presence each time the engine reports it.</summary>
        event EventHandler<UserPresence> RawPresence;
    }

    /// <summary>
    /// Follows the engine state "eyeTracking.userPresence".
    /// </summary>
    public class PresenceAggregator : IPresenceAggregator, IDisposable
    {
        internal const string UserPresenceStatePath = "eyeTracking.userPresence";

        private readonly Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<UserPresence> _observer;

        public PresenceAggregator(IContext context)
        {
            _observer = new Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<UserPresence>(context, UserPresenceStatePath);
            _observer.Changed += OnChanged;
        }

        public event EventHandler<UserPresence> RawPresence;

        public void Dispose()
        {
            _observer.Changed -= OnChanged;
            _observer.Dispose();
        }

        private void OnChanged(object sender, EngineStateValue<UserPresence> value)
        {
            if (value.IsValid)
            {
                RawPresence?.Invoke(this, value.Value);
            }
        }
    }
}

namespace Tobii.EyeX.Interaction.Core.Gaze
{
    using System;
    using Tobii.Interaction;

    public interface IEyePositionProvider
    {
        void Subscribe(Action<StreamData<EyePositionData>> callback);
    }

    /// <summary>
    /// Hands every eye position sample of an eye position stream to the subscribers.
    /// </summary>
    public class EyePositionProvider : IEyePositionProvider
    {
        private readonly object _lock = new object();
        private readonly EyePositionStream _stream;
        private Action<StreamData<EyePositionData>> _callbacks;

        public EyePositionProvider(GlobalDataStreamAgent streamAgent)
        {
            _stream = streamAgent.CreateEyePositionStream(true);
            _stream.EyePosition(OnEyePosition);
        }

        public void Subscribe(Action<StreamData<EyePositionData>> callback)
        {
            lock (_lock)
            {
                _callbacks += callback;
            }
        }

        private void OnEyePosition(EyePositionData data)
        {
            Action<StreamData<EyePositionData>> callbacks;
            lock (_lock)
            {
                callbacks = _callbacks;
            }

            callbacks?.Invoke(new StreamData<EyePositionData>(data));
        }
    }
}
