// Stand-in for the eye-tracking engine client library (Tobii.Interaction): data streams (eye
// position, fixation, gaze point), their data and the global stream agent that creates them. A
// stream delivers only the data fed to it (GlobalDataStreamAgent.Feed), and only while enabled.
namespace Tobii.Interaction
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tobii.Interaction.Framework;
    using Tobii.Interaction.Model;

    public struct Vector3
    {
        public Vector3(double x, double y, double z)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", X, Y, Z);
        }
    }

    /// <summary>
    /// One eye position sample: each eye in millimetres and normalised to the track box.
    /// </summary>
    public class EyePositionData
    {
        public EyePositionData(bool hasLeftEyePosition, bool hasRightEyePosition,
            Vector3 leftEye, Vector3 leftEyeNormalized, Vector3 rightEye, Vector3 rightEyeNormalized,
            double timestamp, double engineTimestamp)
        {
            HasLeftEyePosition = hasLeftEyePosition;
            HasRightEyePosition = hasRightEyePosition;
            LeftEye = leftEye;
            LeftEyeNormalized = leftEyeNormalized;
            RightEye = rightEye;
            RightEyeNormalized = rightEyeNormalized;
            Timestamp = timestamp;
            EngineTimestamp = engineTimestamp;
        }

        public bool HasLeftEyePosition { get; private set; }

        public bool HasRightEyePosition { get; private set; }

        public Vector3 LeftEye { get; private set; }

        public Vector3 LeftEyeNormalized { get; private set; }

        public Vector3 RightEye { get; private set; }

        public Vector3 RightEyeNormalized { get; private set; }

        public double Timestamp { get; private set; }

        public double EngineTimestamp { get; private set; }
    }

    /// <summary>
    /// One sample of a stream, with the time it arrived.
    /// </summary>
    public class StreamData<T>
    {
        public StreamData(T data)
        {
            Data = data;
            Timestamp = DateTime.Now;
        }

        public T Data { get; private set; }

        public DateTime Timestamp { get; private set; }
    }

    /// <summary>
    /// A data stream: delivers fed samples to its callback while it is enabled.
    /// </summary>
    public abstract class DataStream<TData>
    {
        private readonly object _lock = new object();
        private Action<TData> _callback;

        protected DataStream(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; set; }

        protected void SetCallback(Action<TData> callback)
        {
            lock (_lock)
            {
                _callback = callback;
            }
        }

        internal void Deliver(TData data)
        {
            Action<TData> callback;
            lock (_lock)
            {
                callback = IsEnabled ? _callback : null;
            }

            callback?.Invoke(data);
        }
    }

    public class EyePositionStream : DataStream<EyePositionData>
    {
        internal EyePositionStream(bool isEnabled)
            : base(isEnabled)
        {
        }

        /// <summary>Sets the callback for eye position samples; null stops delivery.</summary>
        public void EyePosition(Action<EyePositionData> callback)
        {
            SetCallback(callback);
        }
    }

    public class FixationDataStream : DataStream<object>
    {
        internal FixationDataStream(FixationDataMode mode, bool isEnabled)
            : base(isEnabled)
        {
            Mode = mode;
        }

        public FixationDataMode Mode { get; private set; }
    }

    public class GazePointDataStream : DataStream<object>
    {
        internal GazePointDataStream(GazePointDataMode mode, bool isEnabled)
            : base(isEnabled)
        {
            Mode = mode;
        }

        public GazePointDataMode Mode { get; private set; }
    }

    /// <summary>
    /// Creates data streams on the engine context and hands them what is fed.
    /// </summary>
    public class GlobalDataStreamAgent
    {
        private readonly object _lock = new object();
        private readonly List<WeakReference> _eyePositionStreams = new List<WeakReference>();

        public GlobalDataStreamAgent(IContext context)
        {
        }

        public EyePositionStream CreateEyePositionStream(bool enabled = true)
        {
            var stream = new EyePositionStream(enabled);
            lock (_lock)
            {
                _eyePositionStreams.RemoveAll(w => !w.IsAlive);
                _eyePositionStreams.Add(new WeakReference(stream));
            }

            return stream;
        }

        public FixationDataStream CreateFixationDataStream(FixationDataMode mode, bool enabled = true)
        {
            return new FixationDataStream(mode, enabled);
        }

        public GazePointDataStream CreateGazePointDataStream(GazePointDataMode mode, bool enabled = true)
        {
            return new GazePointDataStream(mode, enabled);
        }

        /// <summary>
        /// Feeds one eye position sample (from the device) to every enabled eye position stream.
        /// </summary>
        public void Feed(EyePositionData data)
        {
            List<EyePositionStream> streams;
            lock (_lock)
            {
                streams = _eyePositionStreams.Select(w => w.Target as EyePositionStream).Where(s => s != null).ToList();
            }

            foreach (var stream in streams)
            {
                stream.Deliver(data);
            }
        }
    }
}
