// Stand-in for the eye-tracking engine client library (Tobii.Interaction): the value of one engine
// state, as handed to state observers. Members are the ones the tray calls.
namespace Tobii.Interaction
{
    using System.Collections.Generic;

    /// <summary>
    /// A state value read from the engine. IsValid is false when the engine holds no value.
    /// </summary>
    public class EngineStateValue<T>
    {
        public EngineStateValue()
        {
        }

        public EngineStateValue(T value)
        {
            Value = value;
            IsValid = true;
        }

        public T Value { get; private set; }

        public bool IsValid { get; private set; }

        public T GetValueOrDefault(T defaultValue = default(T))
        {
            return IsValid ? Value : defaultValue;
        }

        public override bool Equals(object obj)
        {
            var other = obj as EngineStateValue<T>;
            if (other == null)
            {
                return false;
            }

            return IsValid == other.IsValid && EqualityComparer<T>.Default.Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            return IsValid && Value != null ? EqualityComparer<T>.Default.GetHashCode(Value) : 0;
        }

        public override string ToString()
        {
            return IsValid ? string.Format("{0}", Value) : "(invalid)";
        }
    }
}
