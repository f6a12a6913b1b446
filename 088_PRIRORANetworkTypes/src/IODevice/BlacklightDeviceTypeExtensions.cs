/*
 * Maps BlacklightDeviceType values to port modes, display labels and category tests through
 * extension methods. The display label depends on the product family flags in Options.Options: the
 * live family uses one label set, the broadcast family uses another, and a fixed placeholder is
 * returned when neither flag is set. Both concentrator types share one port mode and one live
 * label, while each bridge type gets its own. Types a method does not list fall to its default:
 * None, "Device Unknown", "Unknown" or false.
 */
using Options;

namespace PRIRORA.NetworkTypes.IODevice {
    public static class BlacklightDeviceTypeExtensions
    {
        /// <summary>
        /// Any type other than the two concentrators and the two bridges, the HC types included,
        /// yields BlacklightPortMode.None.
        /// </summary>
        public static BlacklightPortMode GetBlacklightPortMode(this BlacklightDeviceType blacklightDeviceType)
        {
            switch (blacklightDeviceType) {
                case BlacklightDeviceType.BlacklightConcentrator:
                case BlacklightDeviceType.XLightConcentrator:
                    return BlacklightPortMode.Concentrator;
                case BlacklightDeviceType.BlacklightBridge:
                    return BlacklightPortMode.BlacklightBridge;
                case BlacklightDeviceType.XLightBridge:
                    return BlacklightPortMode.XLightBridge;
                default:
                    return BlacklightPortMode.None;
            }
        }

        public static string GetDeviceTypeDisplayString(this BlacklightDeviceType type)
        {
            // The live family is checked first, so if both family flags were true the live labels
            // would win.
            if (Options.Options.IsLiveFamily) {
                return GetLiveDisplayString(type);
            }
            else if (Options.Options.IsBroadcastFamily) {
                return GetBroadcastDisplayString(type);
            }

            // Reached only when neither family flag is set, whatever the type.
            return "??BL Device??";
        }

        private static string GetLiveDisplayString(BlacklightDeviceType type)
        {
            switch (type) {
                case BlacklightDeviceType.BlacklightConcentrator:
                case BlacklightDeviceType.XLightConcentrator:
                    return "BLII Concentrator";
                case BlacklightDeviceType.BlacklightBridge:
                    return "Net I/O BLII Bridge";
                case BlacklightDeviceType.XLightBridge:
                    return "X-Light Bridge";
                default:
                    return "Device Unknown";
            }

        }

        private static string GetBroadcastDisplayString(BlacklightDeviceType type)
        {
            switch (type) {
                case BlacklightDeviceType.HcSrcExternal:
                case BlacklightDeviceType.HcSrcInternal:
                    return "HC SRC";
                case BlacklightDeviceType.HCExternal:
                case BlacklightDeviceType.HCInternal:
                    return "ZenleLin";

                // In the broadcast family, BlacklightDeviceType.None gets a label of its own,
                // whereas the live family sends it to the default label.
                case BlacklightDeviceType.None:
                    return "HC LINK";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// True for exactly the four HC types; the concentrator, bridge and None types return
        /// false.
        /// </summary>
        public static bool DeviceIsZenleLinCard(this BlacklightDeviceType type)
        {
            switch (type)
            {
                case BlacklightDeviceType.HcSrcExternal:
                case BlacklightDeviceType.HcSrcInternal:
                case BlacklightDeviceType.HCExternal:
                case BlacklightDeviceType.HCInternal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A subset of DeviceIsZenleLinCard: only the two internal HC types pass, so HCExternal and
        /// HcSrcExternal return false here.
        /// </summary>
        public static bool DeviceIsInternalZenleLinCard(this BlacklightDeviceType type)
        {
            if (type == BlacklightDeviceType.HCInternal ||
                type == BlacklightDeviceType.HcSrcInternal)
                return true;

            return false;
        }

        /// <summary>
        /// Concentrators are excluded, and for every type this gives the same answer as
        /// GetBlacklightPortMode(type).IsBridgeMode(), because only these two types map to a bridge
        /// port mode.
        /// </summary>
        public static bool IsBridgeDeviceType(this BlacklightDeviceType blacklightDeviceType) {
            return blacklightDeviceType == BlacklightDeviceType.BlacklightBridge ||
                   blacklightDeviceType == BlacklightDeviceType.XLightBridge;
        }
    }
}
