/*
 * Predicates over BlacklightPortMode, plus a fold down to PhysicalPortMode in which Concentrator
 * and BlacklightBridge both become Blacklight and XLightBridge becomes XLight.
 */
using PRIRORA.UtilsLib;
using System;


namespace PRIRORA.NetworkTypes.IODevice
{
	public static class BlacklightPortModeExtensiosns
	{
		public static bool IsBridgeMode(this BlacklightPortMode mode)
		{
			return mode == BlacklightPortMode.BlacklightBridge || mode == BlacklightPortMode.XLightBridge;
		}

		public static bool IsConcentratorMode(this BlacklightPortMode mode)
		{
			return mode == BlacklightPortMode.Concentrator;
		}

		/// <summary>
		/// Concentrator counts as a physical Blacklight mode as well as BlacklightBridge.
		/// </summary>
		public static bool IsPhysicalBlacklightMode(this BlacklightPortMode mode)
		{
			return mode == BlacklightPortMode.Concentrator || mode == BlacklightPortMode.BlacklightBridge;
		}

		public static bool IsPhysicalXLightMode(this BlacklightPortMode mode)
		{
			return mode == BlacklightPortMode.XLightBridge;
		}

		public static PhysicalPortMode GetPhysicalPortMode(this BlacklightPortMode blacklightPortMode)
		{
			// None has no physical mode. The assert flags it, and if execution continues it
			// reaches the ArgumentException below, as does any mode that neither test accepts.
			PriroraAssert.Assert(blacklightPortMode != BlacklightPortMode.None);
			if (IsPhysicalBlacklightMode(blacklightPortMode))
			{
				return PhysicalPortMode.Blacklight;
			}
			if (IsPhysicalXLightMode(blacklightPortMode))
			{
				return PhysicalPortMode.XLight;
			}
			throw new ArgumentException(string.Format("We don't currently handle enum value BlacklightPortMode.{0}", blacklightPortMode));
		}
	}
}
