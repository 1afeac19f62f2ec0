/*
 * Bridges the eye-position stream to EdiEyePositionUpdated events. The constructor subscribes at
 * once, so every sample from then on goes through the calculator. The calculator's possibly
 * extrapolated left and right points are then converted to Vector2 values and tagged with which
 * eyes are present before the event is raised.
 */
using System;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.TrayEdi
{
	public class EdiStreamProvider : IEdiStreamProvider
	{
		private readonly IEyePositionProvider _eyePositionProvider;
		private readonly IEdiEyesPositioningParametersCalculator _ediEyesPositioningParametersCalculator;
		public event EventHandler<EdiEyePosition> EdiEyePositionUpdated;

		public EdiStreamProvider(IEyePositionProvider eyePositionProvider, IEdiEyesPositioningParametersCalculator ediEyesPositioningParametersCalculator)
		{
			_eyePositionProvider = eyePositionProvider;
			_ediEyesPositioningParametersCalculator = ediEyesPositioningParametersCalculator;
			_eyePositionProvider.Subscribe(HandleEyePositionData);
			// Set true at construction; nothing in this class changes it afterwards.
			IsGazeAvaliable = true;
		}

		public bool IsGazeAvaliable { get; private set; }

		private void HandleEyePositionData(StreamData<EyePositionData> eyePositionData)
		{
			_ediEyesPositioningParametersCalculator.ReceiveGazeData(eyePositionData.Data);
			// These are read after ReceiveGazeData, so they hold the extrapolated positions, and
			// an eye filled in by extrapolation counts as detected below.
			var rightEyePositionRaw = _ediEyesPositioningParametersCalculator.RightEyePosition;
			var leftEyePositionRaw = _ediEyesPositioningParametersCalculator.LeftEyePosition;

			// A missing eye gets a parameterless Vector2, so listeners must use DetectedEyes
			// rather than the coordinates to tell that the eye is absent.
			var leftEyePosition = _ediEyesPositioningParametersCalculator.LeftEyePosition == null
				? new Common.Mathematics.Vector2()
				: new Common.Mathematics.Vector2(_ediEyesPositioningParametersCalculator.LeftEyePosition.Value.X, _ediEyesPositioningParametersCalculator.LeftEyePosition.Value.Y);

			var rightEyePosition = _ediEyesPositioningParametersCalculator.RightEyePosition == null
				? new Common.Mathematics.Vector2()
				: new Common.Mathematics.Vector2(_ediEyesPositioningParametersCalculator.RightEyePosition.Value.X, _ediEyesPositioningParametersCalculator.RightEyePosition.Value.Y);

			// None remains only when the calculator returned null for both eyes.
			var eyeConfiguration = EyeConfiguration.None;
			if (rightEyePositionRaw != null && leftEyePositionRaw != null)
			{
				eyeConfiguration = EyeConfiguration.Both;
			}
			else if (rightEyePositionRaw != null)
			{
				eyeConfiguration = EyeConfiguration.Right;
			}
			else if (leftEyePositionRaw != null)
			{
				eyeConfiguration = EyeConfiguration.Left;
			}

			// With no subscribers, the null-conditional call skips the invocation entirely, so the
			// EdiEyePosition object is not even created.
			EdiEyePositionUpdated?.Invoke(this, new EdiEyePosition()
			{
				DetectedEyes = eyeConfiguration,
				Left = leftEyePosition,
				Right = rightEyePosition
			});
		}
	}
}
