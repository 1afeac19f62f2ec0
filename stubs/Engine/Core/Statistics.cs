// Stand-in for the interaction platform's usage statistics (telemetry) recorder
// (Tobii.EyeX.Interaction.Core.Statistics). Plain: each record is written to the log; nothing is sent.
namespace Tobii.EyeX.Interaction.Core.Statistics
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Tobii.Common.Logging;

    public interface IStatisticsRecorder
    {
        void Record(string key, params object[] values);
    }

    public class StatisticsRecorder : IStatisticsRecorder
    {
        public void Record(string key, params object[] values)
        {
            var text = values == null || values.Length == 0
                ? string.Empty
                : " " + string.Join(", ", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture) ?? "null"));
            this.LogInfo("Statistics: " + key + text);
        }
    }
}
