// Stand-in for the eye-tracking engine client library (Tobii.Interaction): data streams (eye
// position, fixation, gaze point), their data and the global stream agent that creates them. Plain:
// a stream keeps whether it is enabled and its callback; no device feeds data here, so it delivers
// nothing.
namespace Tobii.Interaction
{
    using System;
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
    /// One sample of a stream.
    /// </summary>
    public class StreamData<T>
    {
        public StreamData(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }

    /// <summary>
    /// A data stream; it keeps whether it is enabled and its callback.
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
        internal FixationDataStream(bool isEnabled)
            : base(isEnabled)
        {
        }
    }

    public class GazePointDataStream : DataStream<object>
    {
        internal GazePointDataStream(bool isEnabled)
            : base(isEnabled)
        {
        }
    }

    /// <summary>
    /// Creates data streams on the engine context.
    /// </summary>
    public class GlobalDataStreamAgent
    {
        public GlobalDataStreamAgent(IContext context)
        {
        }

        public EyePositionStream CreateEyePositionStream(bool enabled = true)
        {
            return new EyePositionStream(enabled);
        }

        public FixationDataStream CreateFixationDataStream(FixationDataMode mode, bool enabled = true)
        {
            return new FixationDataStream(enabled);
        }

        public GazePointDataStream CreateGazePointDataStream(GazePointDataMode mode, bool enabled = true)
        {
            return new GazePointDataStream(enabled);
        }
    }
}
