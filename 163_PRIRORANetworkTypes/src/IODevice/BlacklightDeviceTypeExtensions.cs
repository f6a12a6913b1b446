/*
 * Extension methods that classify BlacklightDeviceType values: they map each type to a
 * BlacklightPortMode, pick a display label according to the running product family, and answer
 * yes/no questions about ZenleLin cards and bridges. Every method is a plain switch or comparison,
 * and the only shared state is the static family flags read from Options.Options.
 */
using PRIRORA.Options;


namespace PRIRORA.NetworkTypes.IODevice
{
	public static class BlacklightDeviceTypeExtensions
	{
		/// <summary>
		/// Only the bridge types and the two BLII concentrator types map to a port mode; every
		/// other device type, including the ZenleLin cards, yields None.
		/// </summary>
		public static BlacklightPortMode GetBlacklightPortMode(this BlacklightDeviceType blacklightDeviceType)
		{
			switch (blacklightDeviceType)
			{
				case BlacklightDeviceType.XLightBridge:
					return BlacklightPortMode.XLightBridge;
				case BlacklightDeviceType.BlacklightBridge:
					return BlacklightPortMode.BlacklightBridge;
				case BlacklightDeviceType.BlacklightII:
				case BlacklightDeviceType.BlacklightIIUltra:
					return BlacklightPortMode.Concentrator;
				default:
					return BlacklightPortMode.None;
			}
		}

		/// <summary>
		/// The Live check runs first, so if both family flags were true the Live labels would win.
		/// With neither flag set, every type gets the fixed placeholder string.
		/// </summary>
		public static string GetDeviceTypeDisplayString(this BlacklightDeviceType type)
		{
			if (Options.Options.IsLiveFamily)
				return GetLiveDisplayString(type);
			else if (Options.Options.IsBroadcastFamily)
				return GetBroadcastDisplayString(type);
			else
				return "??BL Device??";
		}

		private static string GetLiveDisplayString(BlacklightDeviceType type)
		{
			switch (type)
			{
				case BlacklightDeviceType.BlacklightII:
				case BlacklightDeviceType.BlacklightIIUltra:
					return "BLII Concentrator";
				case BlacklightDeviceType.BlacklightBridge:
					return "Net I/O BLII Bridge";
				case BlacklightDeviceType.XLightBridge:
					return "X-Light Bridge";
				default:
					return "Device Unknown";
			}
		}

		/// <summary>
		/// In this table None has its own label, "HC LINK", rather than falling through to
		/// "Unknown". The BLII and bridge types all fall through to "Unknown" here.
		/// </summary>
		private static string GetBroadcastDisplayString(BlacklightDeviceType type)
		{
			switch (type)
			{
				case BlacklightDeviceType.HCExternal:
				case BlacklightDeviceType.HCInternal:
					return "ZenleLin";
				case BlacklightDeviceType.HcSrcInternal:
				case BlacklightDeviceType.HcSrcExternal:
					return "HC SRC";
				case BlacklightDeviceType.None:
					return "HC LINK";
				default:
					return "Unknown";
			}
		}

		public static bool DeviceIsZenleLinCard(this BlacklightDeviceType type)
		{
			switch (type)
			{
				case BlacklightDeviceType.HCExternal:
				case BlacklightDeviceType.HCInternal:
				case BlacklightDeviceType.HcSrcInternal:
				case BlacklightDeviceType.HcSrcExternal:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Returns true for a subset of what DeviceIsZenleLinCard accepts, namely the two internal
		/// variants.
		/// </summary>
		public static bool DeviceIsInternalZenleLinCard(this BlacklightDeviceType type)
		{
			switch (type)
			{
				case BlacklightDeviceType.HCInternal:
				case BlacklightDeviceType.HcSrcInternal:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Agrees with GetBlacklightPortMode(type).IsBridgeMode(), because the two types tested
		/// here are exactly the ones mapped to bridge modes.
		/// </summary>
		public static bool IsBridgeDeviceType(this BlacklightDeviceType blacklightDeviceType)
		{
			return blacklightDeviceType == BlacklightDeviceType.BlacklightBridge ||
				   blacklightDeviceType == BlacklightDeviceType.XLightBridge;
		}
	}
}
