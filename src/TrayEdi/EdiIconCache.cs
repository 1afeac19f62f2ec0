using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Tray.TrayIcon;

namespace Tobii.EyeX.Interaction.Tray.TrayEdi
{
	/// <summary>
	/// Keyed by the eye pair itself, so two pairs sharing a hash code keep their own icons.
	/// </summary>
	internal class EdiIconCache
	{
		// A cache of already generated icons, with the most recent icons stored last in the list.
		private readonly LinkedList<System.Tuple<EyePair, Icon>> _cachedIcons = new LinkedList<System.Tuple<EyePair, Icon>>();

		private const int MaxCachedIcons = 16;

		public int Count
		{
			get
			{
				return _cachedIcons.Count;
			}
		}

		public bool TryGetValue(EyePair eyePair, out Icon icon)
		{
			icon = _cachedIcons
				.Where(cachedIcon => cachedIcon.Item1 == eyePair)
				.Select(cachedIcon => cachedIcon.Item2)
				.FirstOrFallback(null);

			return icon != null;
		}

		public bool TryGetHashCode(Icon icon, out int hashCode)
		{
			hashCode = _cachedIcons.Where(cachedIcon => cachedIcon.Item2 == icon)
				.Select(cachedIcon => cachedIcon.Item1.GetHashCode()).FirstOrDefault();
			// A cached hash of 0 is indistinguishable from a miss and reports false.
			return hashCode != 0;
		}

		public bool TryGetEyePairHashCode(Icon icon, out int eyePairHashCode)
		{
			eyePairHashCode = _cachedIcons.Where(cachedIcon => cachedIcon.Item2 == icon)
				.Select(cachedIcon => cachedIcon.Item1.GetHashCode()).FirstOrDefault();
			return eyePairHashCode != 0;
		}

		public void Add(EyePair eyePair, Icon icon)
		{
			// At 16 entries the oldest 8 are freed together before the new icon is added, so the
			// count stays between 9 and 16.
			if (_cachedIcons.Count > (MaxCachedIcons - 1))
			{
				// Remove icons if we've reached the max. Remove multiple icons at once to reduce the number of calls to the costly DestroyIcon Win32 func.
				for (int i = 0; i < MaxCachedIcons / 2; ++i)
				{
					if (_cachedIcons.Count == 0)
						break;
					Icon removeIcon = _cachedIcons.First.Value.Item2;
					// The native handle is destroyed explicitly in addition to Dispose.
					TrayIconUtils.DestroyIcon(removeIcon.Handle);
					removeIcon.Dispose();
					_cachedIcons.RemoveFirst();
				}
			}

			_cachedIcons.AddLast(new System.Tuple<EyePair, Icon>(eyePair, icon));
		}

		public void Dispose()
		{
			// Bounded by MaxCachedIcons, which covers every entry because Add never lets the list
			// exceed that size.
			for ( int i = 0 ; i < MaxCachedIcons ; ++i )
			{
				if ( _cachedIcons.Count == 0 )
					break;
				Icon removeIcon = _cachedIcons.First.Value.Item2;
				TrayIconUtils.DestroyIcon( removeIcon.Handle );
				removeIcon.Dispose();
				_cachedIcons.RemoveFirst();
			}
		}
	}
}
