/*
 * Extension methods that each test one option of a WindowBase.WindowSettings value. Every method
 * casts the settings and one mask to uint, ANDs them and returns true when any bit survives, so
 * combined settings answer each test separately.
 */
using UnityEngine;

namespace Mimenia.SDK.GUI
{
	public static class _WindowssHelper
	{
		/// <summary>
		/// With settings of ManualCloseOnly combined with HideDarkBack, both this and
		/// IsHideDarkBack return true.
		/// </summary>
		public static bool IsManualCloseOnly(this WindowBase.WindowSettings _settings)
		{
			return ((uint)_settings & (uint)WindowBase.WindowSettings.ManualCloseOnly) > 0;
		}
		public static bool IsNoCloseallOnOpen(this WindowBase.WindowSettings _settings)
		{
			return ((uint)_settings & (uint)WindowBase.WindowSettings.NoCloseallOnOpen) > 0;
		}

        public static bool IsHideDarkBack(this WindowBase.WindowSettings _settings)
        {
            return ((uint)_settings & (uint)WindowBase.WindowSettings.HideDarkBack) > 0;
        }

        public static bool IsTransparentBack(this WindowBase.WindowSettings _settings)
        {
            return ((uint)_settings & (uint)WindowBase.WindowSettings.TransparentBack) > 0;
        }

		public static bool IsHideMainUI(this WindowBase.WindowSettings _settings)
		{
			return ((uint)_settings & (uint)WindowBase.WindowSettings.HideMainUILayer) > 0;
		}

		public static bool IsSecondary(this WindowBase.WindowSettings _settings)
		{
			return ((uint)_settings & (uint)WindowBase.WindowSettings.SecondaryWindow) > 0;
		}

		/// <summary>
		/// The mask here is WindowBase.WindowSettingPopup, not a WindowSettings member, so true if
		/// any shared bit is set.
		/// </summary>
		public static bool IsPopup(this WindowBase.WindowSettings _settings)
		{
			return ((uint)_settings & (uint)WindowBase.WindowSettingPopup) > 0;
		}
	}
}
