namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
	using PRIRORA.NetworkTypes;

	public static class ScreenTypeHelpers
	{
		/// <summary>
		/// Only Main and Overview have a screen ID. Every other type maps to Unknown.
		/// </summary>
		public static ScreenID ToScreenId(this ScreenType screenType)
		{
			switch (screenType)
			{
				case ScreenType.Main:
					return ScreenID.MainScreen;
				case ScreenType.Overview:
					return ScreenID.OverviewScreen;
				default:
					return ScreenID.Unknown;
			}
		}

		public static ScreenType? ToScreenType(this ScreenID screenId)
		{
			switch (screenId)
			{
				case ScreenID.MainScreen:
					return new ScreenType?(ScreenType.Main);
				case ScreenID.OverviewScreen:
					return new ScreenType?(ScreenType.Overview);
				default:
					return new ScreenType?();
			}
		}

		/// <summary>
		/// Returns false for IDs with no screen type. In that case the out value is Main only
		/// because it must be assigned, and callers should not use it.
		/// </summary>
		public static bool ToScreenType(this ScreenID screenId, out ScreenType screenType)
		{
			var nullableScreenType = ToScreenType(screenId);
			if (nullableScreenType.HasValue)
			{
				screenType = nullableScreenType.Value;
				return true;
			}
			else
			{
				screenType = ScreenType.Main;
				return false;
			}
		}
	}
}
