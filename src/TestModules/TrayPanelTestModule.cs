/*
 * Lets integration tests drive the tray panel by string id: they can click calibration profiles,
 * tray buttons and featured extensions, and read whether each one is enabled. ClickItem and
 * GetTestModuleState both look first for a calibration profile whose FullName equals the id. If
 * none matches, they fall back to two tables keyed by IntegrationIds: one predicate that says
 * whether the control is enabled, and one action that performs the click. All checks run on the
 * calling thread. Only the click itself is posted through Execute.OnUIThreadAsync, and ClickItem
 * does not await the returned task. Failures reach the caller as IntegrationException with
 * ItemNotFound or TestFailed.
 */
using Caliburn.Micro;
using Tobii.Common.Logging;
using Tobii.EyeX.Integration.Framework;
using Tobii.EyeX.Interaction.Tray.TrayPanel.CalibrationProfile;
using Tobii.EyeX.Interaction.Tray.ViewModels;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.EyeX.Interaction.Tray.TestModules
{
    public class TrayPanelTestModule : ITestModule
    {
        /// <summary>
        /// The three view models are passed into every table delegate when it is invoked, because
        /// field initializers cannot read these instance fields.
        /// </summary>
        private readonly TrayPanelViewModel _trayPanelViewModel;
        private readonly ProfilesViewModel _profilesViewModel;
        private readonly GamesAndAppsViewModel _gamesAndAppsViewModel;

        public TrayPanelTestModule(TrayPanelViewModel trayPanelViewModel, ProfilesViewModel profilesViewModel, GamesAndAppsViewModel gamesAndAppsViewModel)
        {
            _trayPanelViewModel = trayPanelViewModel;
            _profilesViewModel = profilesViewModel;
            _gamesAndAppsViewModel = gamesAndAppsViewModel;
        }

        /// <summary>
        /// Enablement predicates by id. Message board, game hub download and gaming apps always
        /// report enabled, and guest calibration reuses CanCreateNewProfile. TrayPanel_Message
        /// gives false when there is no message. The four extension entries throw TestFailed when
        /// their extension is absent, rather than returning false.
        /// </summary>
        private Dictionary<string, Func<TrayPanelViewModel, ProfilesViewModel, GamesAndAppsViewModel, bool>> _checkButtonIsEnabledForTestItem = new Dictionary
            <string, Func<TrayPanelViewModel, ProfilesViewModel, GamesAndAppsViewModel, bool>>
        {
            {IntegrationIds.TrayPanel_SettingsButton, (trayPanel, profiles, gamesAndApps) => trayPanel.CanLaunchSettings},
            {IntegrationIds.TrayPanel_SetupDisplayButton, (trayPanel, profiles, gamesAndApps) => trayPanel.CanSetupDisplay},
            {IntegrationIds.TrayPanel_GazeTraceButton, (trayPanel, profiles, gamesAndApps) => trayPanel.CanEnableGazeTrace},
            {IntegrationIds.TrayPanel_CreateNewProfileButton, (trayPanel, profiles, gamesAndApps) => profiles.CanCreateNewProfile},
            {IntegrationIds.TrayPanel_GuestCalibrationButton, (trayPanel, profiles, gamesAndApps) => profiles.CanCreateNewProfile},
            {IntegrationIds.TrayPanel_EnableDisableEyeTrackingButton, (trayPanel, profiles, gamesAndApps) => trayPanel.CanEnableDisableEyeTracking},
            {IntegrationIds.TrayPanel_GamesAndExperienceButton, (trayPanel, profiles, gamesAndApps) => trayPanel.CanOpenGamesAndAppsView},
            {IntegrationIds.TrayPanel_MessageBoardButton, (trayPanel, profiles, gamesAndApps) => true},
            {IntegrationIds.TrayPanel_StartIntroButton, (trayPanel, profiles, gamesAndApps) => ExtensionItemIsEnabled(gamesAndApps, LanguageResources.GamesAndAppsView_PrimaryHeading_Intro)},
            {IntegrationIds.TrayPanel_StartOverviewButton, (trayPanel, profiles, gamesAndApps) => ExtensionItemIsEnabled(gamesAndApps, LanguageResources.GamesAndAppsView_PrimaryHeading_ProductOverview)},
            {IntegrationIds.TrayPanel_GameHubDownloadButton, (trayPanel, profiles, gamesAndApps) => true},
            {IntegrationIds.TrayPanel_GameAppsTobiiGamingButton, (trayPanel, profiles, gamesAndApps) => true},
            {IntegrationIds.TrayPanel_OverwolfButton, (trayPanel, profiles, gamesAndApps) => ExtensionItemIsEnabled(gamesAndApps, LanguageResources.GamesAndAppsView_PrimaryHeading_Overwolf)},
            {IntegrationIds.TrayPanel_DynavoxGazePointButton, (trayPanel, profiles, gamesAndApps) => ExtensionItemIsEnabled(gamesAndApps, LanguageResources.GamesAndAppsView_PrimaryHeading_GazePoint)},
            {IntegrationIds.TrayPanel_Message, (trayPanel, profiles, gamesAndApps) => trayPanel.TrayPanelMessage?.IsClickable ?? false},
            {IntegrationIds.TrayPanel_OpenProfilesViewButton, (trayPanel, profiles, gamesAndApps) => trayPanel.CanOpenProfilesView}
        };

        /// <summary>
        /// Click actions by id, holding the same sixteen keys as the predicate table. An id that is
        /// missing here but present there still ends in ItemNotFound, after its enablement check
        /// has passed.
        /// </summary>
        private Dictionary<string, Action<TrayPanelViewModel, ProfilesViewModel, GamesAndAppsViewModel>> _clickButtonForTestItem = new Dictionary<string, Action<TrayPanelViewModel, ProfilesViewModel, GamesAndAppsViewModel>>
        {
            {IntegrationIds.TrayPanel_SettingsButton, (trayPanel, profiles, gamesAndApps) => trayPanel.LaunchSettings()},
            {IntegrationIds.TrayPanel_SetupDisplayButton, (trayPanel, profiles, gamesAndApps) => trayPanel.SetupDisplay()},
            {IntegrationIds.TrayPanel_GazeTraceButton, (trayPanel, profiles, gamesAndApps) => ClickGazeTrace(trayPanel)},
            {IntegrationIds.TrayPanel_CreateNewProfileButton, (trayPanel, profiles, gamesAndApps) => profiles.CreateNewProfile()},
            {IntegrationIds.TrayPanel_GuestCalibrationButton, (trayPanel, profiles, gamesAndApps) => profiles.GuestCalibration()},
            {IntegrationIds.TrayPanel_EnableDisableEyeTrackingButton, (trayPanel, profiles, gamesAndApps) => trayPanel.EnableDisableEyeTracking()},
            {IntegrationIds.TrayPanel_GamesAndExperienceButton, (trayPanel, profiles, gamesAndApps) => trayPanel.OpenGamesAndAppsView() },
            {IntegrationIds.TrayPanel_MessageBoardButton, (trayPanel, profiles, gamesAndApps) => trayPanel.ClickTrayPanelMessageBoardButton(trayPanel.TrayPanelMessageBoardItem)},
            {IntegrationIds.TrayPanel_StartIntroButton, (trayPanel, profiles, gamesAndApps) => ClickExtensionItem(gamesAndApps, LanguageResources.GamesAndAppsView_PrimaryHeading_Intro) },
            {IntegrationIds.TrayPanel_StartOverviewButton, (trayPanel, profiles, gamesAndApps) => ClickExtensionItem(gamesAndApps, LanguageResources.GamesAndAppsView_PrimaryHeading_ProductOverview) },
            {IntegrationIds.TrayPanel_GameHubDownloadButton, (trayPanel, profiles, gamesAndApps) => gamesAndApps.GameHubDownload() },
            {IntegrationIds.TrayPanel_GameAppsTobiiGamingButton, (trayPanel, profiles, gamesAndApps) => gamesAndApps.TobiiGaming() },
            {IntegrationIds.TrayPanel_OverwolfButton, (trayPanel, profiles, gamesAndApps) => ClickExtensionItem(gamesAndApps, LanguageResources.GamesAndAppsView_PrimaryHeading_Overwolf) },
            {IntegrationIds.TrayPanel_DynavoxGazePointButton, (trayPanel, profiles, gamesAndApps) => ClickExtensionItem(gamesAndApps, LanguageResources.GamesAndAppsView_PrimaryHeading_GazePoint) },
            {IntegrationIds.TrayPanel_Message, (trayPanel, profiles, gamesAndApps) => trayPanel.TrayPanelMessage?.ClickAction?.Invoke() },
            {IntegrationIds.TrayPanel_OpenProfilesViewButton, (trayPanel, profiles, gamesAndApps) => trayPanel.OpenProfilesView() },

        };

        /// <summary>
        /// Example: for TrayPanel_GazeTraceButton while CanEnableGazeTrace is false, no profile
        /// matches, the key is found, and the predicate returns false, so TestFailed is thrown and
        /// nothing is posted to the UI thread.
        /// </summary>
        public void ClickItem(string item)
        {
            this.LogInfo("IntegrationTests: ClickItem " + item);
            // A null profile list yields null here, so the id falls through to the button tables.
            // If a profile's FullName equals a button id, the profile wins.
            var profile = _profilesViewModel.CalibrationProfiles?.FirstOrDefault(x => x.FullName == item);
            if (profile != null)
            {
                if (!profile.IsEnabled)
                {
                    // A disabled profile fails the test instead of being clicked.
                    throw new IntegrationException(Result.TestFailed);
                }

                // The task is not awaited, so an exception thrown by ClickProfileItem does not
                // reach this caller.
                Execute.OnUIThreadAsync(async () => _profilesViewModel.ClickProfileItem(profile));
                return;
            }

            if (!_checkButtonIsEnabledForTestItem.ContainsKey(item))
            {
                throw new IntegrationException(Result.ItemNotFound);
            }

            // Enablement is checked before any click is posted. Extension predicates can throw
            // TestFailed here themselves.
            if (!_checkButtonIsEnabledForTestItem[item].Invoke(_trayPanelViewModel, _profilesViewModel, _gamesAndAppsViewModel))
            {
                throw new IntegrationException(Result.TestFailed);
            }

            if (!_clickButtonForTestItem.ContainsKey(item))
            {
                this.LogInfo("was not found in list of click actions");
                throw new IntegrationException(Result.ItemNotFound);
            }

            // The action is looked up inside the lambda, so the dictionary is read only when the
            // UI thread runs it.
            Execute.OnUIThreadAsync(async () => _clickButtonForTestItem[item].Invoke(_trayPanelViewModel, _profilesViewModel, _gamesAndAppsViewModel));
        }

        /// <summary>
        /// Toggles gaze trace from its current state, so each click flips it: enabled becomes
        /// disabled and the other way round.
        /// </summary>
        private static void ClickGazeTrace(TrayPanelViewModel trayPanelViewModel)
        {
            if (trayPanelViewModel.GazeTraceEnabled)
            {
                trayPanelViewModel.DisableGazeTrace();
            }
            else
            {
                trayPanelViewModel.EnableGazeTrace();
            }
        }

        /// <summary>
        /// Takes the first featured extension whose Name equals the given heading string. Throwing
        /// when none exists lets a test tell a missing extension from one that is merely disabled.
        /// </summary>
        private static bool ExtensionItemIsEnabled(GamesAndAppsViewModel gamesAndAppsViewModel, String name)
        {
            var extensionItem = gamesAndAppsViewModel.FeaturedExtensions.FirstOrDefault(x => x.Name == name);

            if (extensionItem == null)
            {
                throw new IntegrationException(Result.TestFailed);
            }
            return extensionItem.IsEnabled;
        }

        /// <summary>
        /// Uses the same lookup as ExtensionItemIsEnabled, without checking IsEnabled. The caller
        /// does that first through the predicate table.
        /// </summary>
        private static void ClickExtensionItem(GamesAndAppsViewModel gamesAndAppsViewModel, String name)
        {
            var extensionItem = gamesAndAppsViewModel.FeaturedExtensions.FirstOrDefault(x => x.Name == name);

            if (extensionItem == null)
            {
                throw new IntegrationException(Result.TestFailed);
            }

            // Runs on the UI thread, because this helper is reached only from a click action
            // posted by ClickItem.
            gamesAndAppsViewModel.ExecuteExtensionListItem(extensionItem);
        }

        /// <summary>
        /// Maps the enablement result to the ButtonState_Enabled or ButtonState_Disabled string.
        /// The same profile-first lookup applies. An unknown id throws ItemNotFound, and a missing
        /// featured extension throws TestFailed from its predicate.
        /// </summary>
        public string GetTestModuleState(string item)
        {
            this.LogInfo("IntegrationTests: GetTestModuleState of " + item);
            var profile = _profilesViewModel.CalibrationProfiles?.FirstOrDefault(x => x.FullName == item);
            if (profile != null)
            {
                return profile.IsEnabled ? IntegrationIds.ButtonState_Enabled : IntegrationIds.ButtonState_Disabled;
            }

            if (!_checkButtonIsEnabledForTestItem.ContainsKey(item))
            {
                throw new IntegrationException(Result.ItemNotFound);
            }

            return _checkButtonIsEnabledForTestItem[item].Invoke(_trayPanelViewModel, _profilesViewModel, _gamesAndAppsViewModel) ? IntegrationIds.ButtonState_Enabled : IntegrationIds.ButtonState_Disabled;
        }

        /// <summary>
        /// The id by which the test framework addresses this module.
        /// </summary>
        public string TestModuleId { get { return IntegrationIds.TestModuleId_TrayPanel; } }
        /// <summary>
        /// The view models are supplied through the constructor and are not disposed here.
        /// </summary>
        public void Dispose() { }
    }
}
