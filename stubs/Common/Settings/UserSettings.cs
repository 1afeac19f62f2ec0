// Stand-in for the interaction platform's settings store (Tobii.EyeX.Interaction.Settings.Configuration):
// IUserSettings and the parts the tray reads. UserSettings reads the one settings file shipped with
// the program, TraySettings.json beside the executable (src/TraySettings.json). The values the tray
// writes (PersistentSettings) are written back to that file, and SettingsUpdated is raised.
namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    using System;
    using System.IO;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Tobii.Common.Logging;
    using ReleaseMaturity = Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl.ConstraintAttributes.ReleaseMaturity;

    public class SettingsUpdatedEventArgs : EventArgs
    {
    }

    public interface IUserSettings
    {
        event EventHandler<SettingsUpdatedEventArgs> SettingsUpdated;

        VouchersSettings Vouchers { get; }
        ExternalNotificationsSettings ExternalNotifications { get; }
        TraySettings Tray { get; }
        BetaModeSettings BetaMode { get; }
        ReleaseMaturity ReleaseMaturityLevel { get; }
        PersistentSettings PersistentSettings { get; }
        UpdaterSettings Updater { get; }
    }

    public class VouchersSettings
    {
        /// <summary>Address of the voucher service; {0} receives the encrypted request package.</summary>
        public string ServiceUri { get; set; }
        /// <summary>Registry key (under HKCU) where the voucher state is kept.</summary>
        public string VouchersRegKey { get; set; }
        public int UpdateIntervalS { get; set; }
        public int DelayedFromStartTimeS { get; set; }
    }

    public class ExternalNotificationsSettings
    {
        public string ExternalNotificationsRegKey { get; set; }
        public int UpdateIntervalS { get; set; }
        public int DelayedFromStartTimeS { get; set; }
    }

    public class TraySettings
    {
        /// <summary>Port on 127.0.0.1 where the command messenger takes integration-test commands (--enableIntegrationTests).</summary>
        public int IntegrationTestPort { get; set; }
        public TrayNotificationSettings TrayNotitifcationSettings { get; set; } = new TrayNotificationSettings();
    }

    public class TrayNotificationSettings
    {
        public int MinDelaySinceFirstLaunchMinutes { get; set; }
        public int MinDelaySinceLastLaunchMinutes { get; set; }
    }

    public class UpdaterSettings
    {
        /// <summary>Feed file the updater service stand-in lists updates from; a relative path is taken from the program's folder.</summary>
        public string FeedFile { get; set; }
    }

    public class BetaModeSettings
    {
        public bool Enabled { get; set; }
    }

    /// <summary>Flags the tray sets once; each change is saved to the settings file at once.</summary>
    public class PersistentSettings
    {
        private bool _hasClickedGetStarted;
        private bool _unDimScreenToastShown;
        private bool _turnOnScreenToastShown;

        [JsonIgnore]
        internal Action<string> Changed { get; set; }

        public bool HasClickedGetStarted
        {
            get => _hasClickedGetStarted;
            set => Set(ref _hasClickedGetStarted, value, nameof(HasClickedGetStarted));
        }

        public bool UnDimScreenToastShown
        {
            get => _unDimScreenToastShown;
            set => Set(ref _unDimScreenToastShown, value, nameof(UnDimScreenToastShown));
        }

        public bool TurnOnScreenToastShown
        {
            get => _turnOnScreenToastShown;
            set => Set(ref _turnOnScreenToastShown, value, nameof(TurnOnScreenToastShown));
        }

        private void Set(ref bool field, bool value, string name)
        {
            if (field == value)
            {
                return;
            }
            field = value;
            Changed?.Invoke(name);
        }
    }

    public class UserSettings : IUserSettings
    {
        private const string SettingsFileName = "TraySettings.json";

        private readonly object _fileLock = new object();
        private readonly string _filePath;

        /// <summary>Reads TraySettings.json from the program's folder; a missing or broken file throws.</summary>
        public UserSettings()
        {
            _filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SettingsFileName);
            var file = JsonConvert.DeserializeObject<SettingsFile>(File.ReadAllText(_filePath))
                       ?? throw new InvalidDataException("Empty settings file: " + _filePath);

            Vouchers = file.Vouchers ?? new VouchersSettings();
            ExternalNotifications = file.ExternalNotifications ?? new ExternalNotificationsSettings();
            Tray = file.Tray ?? new TraySettings();
            BetaMode = file.BetaMode ?? new BetaModeSettings();
            ReleaseMaturityLevel = file.ReleaseMaturityLevel;
            PersistentSettings = file.PersistentSettings ?? new PersistentSettings();
            PersistentSettings.Changed = OnPersistentSettingChanged;
            Updater = file.Updater ?? new UpdaterSettings();
        }

        public event EventHandler<SettingsUpdatedEventArgs> SettingsUpdated;

        public VouchersSettings Vouchers { get; }
        public ExternalNotificationsSettings ExternalNotifications { get; }
        public TraySettings Tray { get; }
        public BetaModeSettings BetaMode { get; }
        public ReleaseMaturity ReleaseMaturityLevel { get; }
        public PersistentSettings PersistentSettings { get; }
        public UpdaterSettings Updater { get; }

        private void OnPersistentSettingChanged(string name)
        {
            try
            {
                lock (_fileLock)
                {
                    var root = JObject.Parse(File.ReadAllText(_filePath));
                    root[nameof(PersistentSettings)] = JObject.FromObject(PersistentSettings);
                    var temporary = _filePath + ".tmp";
                    File.WriteAllText(temporary, root.ToString(Formatting.Indented));
                    File.Copy(temporary, _filePath, true);
                    File.Delete(temporary);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
            {
                this.LogError("Could not save " + name + " to " + _filePath, e);
            }

            SettingsUpdated?.Invoke(this, new SettingsUpdatedEventArgs());
        }

        private class SettingsFile
        {
            public VouchersSettings Vouchers { get; set; }
            public ExternalNotificationsSettings ExternalNotifications { get; set; }
            public TraySettings Tray { get; set; }
            public BetaModeSettings BetaMode { get; set; }
            [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public ReleaseMaturity ReleaseMaturityLevel { get; set; }
            public PersistentSettings PersistentSettings { get; set; }
            public UpdaterSettings Updater { get; set; }
        }
    }
}
