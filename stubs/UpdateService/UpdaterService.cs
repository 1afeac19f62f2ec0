// Stands in for the updater service that runs on the machine (one per machine, so one per process here),
// which the UpdateServer client and the update manager talk to. It lists the updates written in a feed
// file, whose path is a setting, and invents none. The service is there when its feed file is; a feed
// that can't be read is reported as a failed request.
// Feed format: {"updates":[{"name":"…","version":"1.2.3.4","description":"…"}]}
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.UpdateService.Interface.UpdateServer;

namespace Tobii.UpdateService.Interface
{
    internal static class UpdaterService
    {
        private static readonly HashSet<string> Installed = new HashSet<string>();

        /// <summary>The feed file named in the settings; a relative path is taken from the program's folder.</summary>
        private static string FeedFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, new UserSettings().Updater.FeedFile); }
        }

        internal static bool IsRunning
        {
            get
            {
                try
                {
                    return File.Exists(FeedFile);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>The feed's updates, less those installed here.</summary>
        internal static UpdateStatus GetAvailableUpdates()
        {
            try
            {
                var updates = ReadFeed() ?? new Update[0];
                lock (Installed)
                {
                    return new UpdateStatus
                    {
                        ErrorCode = UpdateErrorCode.Success,
                        Updates = updates.Where(u => !Installed.Contains(u.Name + " " + u.Version)).ToArray()
                    };
                }
            }
            catch (Exception e)
            {
                return new UpdateStatus { ErrorCode = UpdateErrorCode.Failure, Message = e.Message };
            }
        }

        /// <summary>Installs what the feed lists: they are no longer offered afterwards.</summary>
        internal static UpdateErrorCode InstallUpdates()
        {
            try
            {
                var updates = ReadFeed() ?? new Update[0];
                lock (Installed)
                {
                    foreach (var update in updates)
                    {
                        Installed.Add(update.Name + " " + update.Version);
                    }
                }
                return UpdateErrorCode.Success;
            }
            catch (Exception)
            {
                return UpdateErrorCode.Failure;
            }
        }

        private static Update[] ReadFeed()
        {
            return JsonConvert.DeserializeObject<Feed>(File.ReadAllText(FeedFile))?.Updates;
        }

        private class Feed
        {
            public Update[] Updates { get; set; }
        }
    }
}
