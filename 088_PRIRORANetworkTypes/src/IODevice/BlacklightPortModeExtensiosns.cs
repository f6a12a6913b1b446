/*
 * Classifies BlacklightPortMode values for callers as bridge or concentrator, and as running on
 * Blacklight or X-Light hardware. GetPhysicalPortMode is built on the two physical tests, so a
 * mode that neither test accepts throws there. Concentrator and BlacklightBridge both map to the
 * Blacklight physical mode, and XLightBridge maps to XLight.
 */
using PRIRORA.UtilsLib;
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkTypes.IODevice
{
    public static class BlacklightPortModeExtensiosns
    {
        public static bool IsBridgeMode(this BlacklightPortMode mode)
        {
            return mode == BlacklightPortMode.BlacklightBridge ||
                   mode == BlacklightPortMode.XLightBridge;
        }

        public static bool IsConcentratorMode(this BlacklightPortMode mode)
        {
            return mode == BlacklightPortMode.Concentrator;
        }

        public static bool IsPhysicalBlacklightMode(this BlacklightPortMode mode)
        {
            return mode == BlacklightPortMode.Concentrator ||
                   mode == BlacklightPortMode.BlacklightBridge;
        }

        public static bool IsPhysicalXLightMode(this BlacklightPortMode mode)
        {
            return mode == BlacklightPortMode.XLightBridge;
        }

        public static PhysicalPortMode GetPhysicalPortMode(this BlacklightPortMode blacklightPortMode)
        {
            // None is rejected by assertion before the lookup; if the assertion does not stop
            // execution, None falls through to the exception below.
            PriroraAssert.Assert(blacklightPortMode != BlacklightPortMode.None);
            if (IsPhysicalBlacklightMode(blacklightPortMode)) {
                return PhysicalPortMode.Blacklight;
            }
            else if (IsPhysicalXLightMode(blacklightPortMode)) {
                return PhysicalPortMode.XLight;
            }
            // Reached for any mode that neither physical test accepts.
            throw new ArgumentException(string
                .Format("We don\'t currently handle enum value BlacklightPortMode.{0}",
                    blacklightPortMode));
        }
    }
}
