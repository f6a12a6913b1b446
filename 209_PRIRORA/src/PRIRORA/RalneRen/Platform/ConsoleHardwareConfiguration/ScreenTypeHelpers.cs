/*
 * Converts between screen types and screen IDs. Only Main and Overview have an ID, so any other
 * value converts to NotDefined or to no type.
 */
namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
	using PRIRORA.NetworkTypes;

	public static class ScreenTypeHelpers
	{
		/// <summary>
		/// Only Main and Overview have a screen ID. Every other type maps to NotDefined.
		/// </summary>
		public static ScreenID ToScreenId(this ScreenType screenType)
		{
			switch (screenType)
			{
				case ScreenType.Main:
					return ScreenID.Internal1;
				case ScreenType.Overview:
					return ScreenID.External;
				default:
					return ScreenID.NotDefined;
			}
		}

		public static ScreenType? ToScreenType(this ScreenID screenId)
		{
			switch (screenId)
			{
				case ScreenID.Internal1:
					return new ScreenType?(ScreenType.Main);
				case ScreenID.External:
					return new ScreenType?(ScreenType.Overview);
				default:
					// An ID with no screen type gives a null value.
					return new ScreenType?();
			}
		}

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
				// Main is only a filler for the out parameter, so callers must check the returned
				// bool before using it.
				screenType = ScreenType.Main;
				return false;
			}
		}
	}
}
