/*
 * Carries one update: the left and right eye positions and which eyes counted as detected.
 */
using Tobii.EyeX.Common.Mathematics;

namespace Tobii.EyeX.Interaction.Tray.TrayEdi
{
	public class EdiEyePosition
	{
		public Vector2 Left
		{
			get;
			set;
		}

		public Vector2 Right
		{
			get;
			set;
		}

		public EyeConfiguration DetectedEyes
		{
			get;
			set;
		}
	}
}
