/*
 * Routes start and stop requests for each TobiiApplication to a strategy object looked up in one
 * of two tables built by the constructor. EyeXInteraction and EngineCore share the headless
 * terminator, and the window-owning applications share the UI terminator. Starters differ per
 * application. Every method hands back the strategy's task without awaiting it, so callers decide
 * whether to wait.
 */
using Tobii.EyeX.Interaction.Foundation.Applications;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
	public class ApplicationHandler : IApplicationHandler
	{
		private readonly Dictionary<TobiiApplication, IApplicationStarter> _applicationStarters;
		private readonly Dictionary<TobiiApplication, IApplicationTerminator> _applicationTerminators;

		public ApplicationHandler(
			NonUITobiiApplicationTerminator headlessTobiiApplicationTerminator,
			UIApplicationTerminator uiApplicationTerminator,
			InteractionEngineStarter interactionEngineStarter,
			EyeXInteractionStarter eyeXInteractionStarter,
			ITroubleshootStarter troubleshootStarter)
		{
			// Stop and StopAllApplications only reach applications listed here; Stop with any
			// other key, such as Settings, throws KeyNotFoundException from the indexer.
			_applicationTerminators = new Dictionary<TobiiApplication, IApplicationTerminator>
			{
				{TobiiApplication.EyeXInteraction, headlessTobiiApplicationTerminator},
				{TobiiApplication.EngineCore, headlessTobiiApplicationTerminator},
				{TobiiApplication.TobiiTray, uiApplicationTerminator},
				{TobiiApplication.RacingOverlay, uiApplicationTerminator},
				{TobiiApplication.Troubleshoot, uiApplicationTerminator},
				{TobiiApplication.GameHubOverlay, uiApplicationTerminator},
				{TobiiApplication.GameHub, uiApplicationTerminator},
				{TobiiApplication.GameHubCalibration, uiApplicationTerminator}
			};

			// The Intro and ProductOverview keys launch different values (GameHubIntroVideo and
			// GameHubProductOverview), so the key asked for is not the application that gets
			// started.
			_applicationStarters = new Dictionary<TobiiApplication, IApplicationStarter>
			{
				{TobiiApplication.Troubleshoot, troubleshootStarter},
				{TobiiApplication.EyeXInteraction, eyeXInteractionStarter},
				{TobiiApplication.EngineCore, interactionEngineStarter},
				{TobiiApplication.TobiiTray, new DefaultTobiiApplicationStarter(TobiiApplication.TobiiTray)},
				{TobiiApplication.GameHub, new IntroAndOverviewStarter(TobiiApplication.GameHub)},
				{TobiiApplication.GameHubCalibration, new IntroAndOverviewStarter(TobiiApplication.GameHubCalibration)},
				{TobiiApplication.Intro, new IntroAndOverviewStarter(TobiiApplication.GameHubIntroVideo)},
				{TobiiApplication.ProductOverview, new IntroAndOverviewStarter(TobiiApplication.GameHubProductOverview)},
				{TobiiApplication.Settings, new DefaultTobiiApplicationStarter(TobiiApplication.Settings)}
			};
		}

		public Task Stop(TobiiApplication tobiiApplication)
		{
			return _applicationTerminators[tobiiApplication].Stop(tobiiApplication);
		}

		public Task[] StopAllApplications()
		{
			// All terminators start at once. Shared instances are called once per key, so the
			// headless terminator runs twice and the UI terminator six times, each with its own
			// application.
			return _applicationTerminators.Select(x => x.Value.Stop(x.Key)).ToArray();
		}

		public Task<bool> TryStart(TobiiApplication tobiiApplication, bool waitForExit = false)
		{
			// waitForExit passes straight through to the starter. An application with no starter
			// entry throws KeyNotFoundException.
			return _applicationStarters[tobiiApplication].Start(waitForExit);
		}
	}
}
