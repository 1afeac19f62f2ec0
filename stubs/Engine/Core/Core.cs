// Stand-in for the interaction platform's core (Tobii.EyeX.Interaction.Core): the calibration profile
// name parser.
namespace Tobii.EyeX.Interaction.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public enum CorrectiveLens
    {
        False,
        True
    }

    public class CalibrationProfileData
    {
        public CalibrationProfileData(string name, bool isGuest, CorrectiveLens correctiveLens)
        {
            Name = name;
            IsGuest = isGuest;
            CorrectiveLens = correctiveLens;
        }

        public string Name { get; private set; }

        public bool IsGuest { get; private set; }

        public CorrectiveLens CorrectiveLens { get; private set; }
    }

    /// <summary>
    /// A calibration profile's full name is its display name, optionally followed by tags after a
    /// '|': "guest" marks a guest profile, "glasses" one calibrated with corrective lenses
    /// (e.g. "Anna|glasses", "Guest|guest"). A name without tags is a plain profile.
    /// </summary>
    public static class CalibrationProfileParser
    {
        private const char TagSeparator = '|';

        public static CalibrationProfileData Parse(string fullName)
        {
            var parts = (fullName ?? string.Empty).Split(TagSeparator);
            var tags = parts.Skip(1).Select(t => t.Trim()).ToList();
            return new CalibrationProfileData(
                parts[0],
                tags.Contains("guest", StringComparer.OrdinalIgnoreCase),
                tags.Contains("glasses", StringComparer.OrdinalIgnoreCase) ? CorrectiveLens.True : CorrectiveLens.False);
        }

        public static bool IsGuest(string fullName)
        {
            return Parse(fullName).IsGuest;
        }
    }
}
