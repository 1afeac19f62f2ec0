// Stand-in for the maker's extension helpers (Tobii.EyeX.Common.Extensions): Raise for event
// handlers, IsNullOrEmpty for strings, ForEach, FirstOrFallback, ToSpacedString, and
// LogExtensions, the static (non-extension) form of the log calls that some files write out in full;
// it forwards to Tobii.Common.Logging, which holds the extension methods.
namespace Tobii.EyeX.Common.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public static class EventHandlerExtensions
    {
        /// <summary>Raises the event with EventArgs.Empty; does nothing when nobody listens.</summary>
        public static void Raise(this EventHandler handler, object sender)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }

        public static void Raise(this EventHandler handler, object sender, EventArgs args)
        {
            handler?.Invoke(sender, args);
        }

        public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
        {
            handler?.Invoke(sender, args);
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Puts a space between the words of a joined-up name: "PageUp" gives "Page Up",
        /// "F10" and "a" stay as they are.
        /// </summary>
        public static string ToSpacedString(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var builder = new StringBuilder(value.Length + 4);
            for (var i = 0; i < value.Length; i++)
            {
                var c = value[i];
                if (i > 0 && char.IsUpper(c) && (char.IsLower(value[i - 1])
                    || (char.IsUpper(value[i - 1]) && i + 1 < value.Length && char.IsLower(value[i + 1]))))
                {
                    builder.Append(' ');
                }
                builder.Append(c);
            }
            return builder.ToString();
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>The first element, or <paramref name="fallback"/> when there is none.</summary>
        public static T FirstOrFallback<T>(this IEnumerable<T> source, T fallback)
        {
            foreach (var item in source)
            {
                return item;
            }
            return fallback;
        }
    }

    public static class LogExtensions
    {
        public static void LogDebug(object source, string message) => Tobii.Common.Logging.LogExtensions.LogDebug(source, message);

        public static void LogInfo(object source, string message) => Tobii.Common.Logging.LogExtensions.LogInfo(source, message);

        public static void LogError(object source, string message) => Tobii.Common.Logging.LogExtensions.LogError(source, message);
    }
}
