/*
 * Derives compact labels and numbers from ComponentType values. ShortEnumName removes every
 * lowercase a–z letter from the enum name, so ControlSurface1 becomes "CS1" and
 * MeterBridgeScreen12 becomes "MBS12". InstanceNumber maps the numbered control surfaces, channel
 * views, meter bridge screens and main meter bridges to the number in their series, so one
 * reusable class can be told which instance it is.
 */
using System.Text.RegularExpressions;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Extension methods for making calculations with <c>ComponentType</c> enums.
    /// </summary>
    public static class ComponentTypeEx
    {
        /// <summary>
        /// Declares a short form of ComponentType enum names, e.g. "CS1" to indicate Control Surface 1.
        /// </summary>
        public static string ShortEnumName(this ComponentType location) => Regex.Replace(location.ToString(), @"[a-z]", string.Empty);

        /// <summary>
        /// Declares a number corresponding to predefined components. This is used when we need to make use
        /// of a re-usable class e.g. ControlSurface.
        /// </summary>
        public static int? InstanceNumber(this ComponentType location)
        {
            // Numbers are counted within each family, not across them: ControlSurface2,
            // ChannelView2, MeterBridgeScreen2 and MainMeterBridge2 all return 2, so the caller
            // must already know the family.
            switch (location)
            {
                case ComponentType.ControlSurface1:
                    return 1;

                case ComponentType.ControlSurface2:
                    return 2;

                case ComponentType.ControlSurface3:
                    return 3;

                case ComponentType.ControlSurface4:
                    return 4;

                case ComponentType.ControlSurface5:
                    return 5;

                case ComponentType.ControlSurface6:
                    return 6;

                case ComponentType.ControlSurface7:
                    return 7;

                case ComponentType.ControlSurface8:
                    return 8;

                case ComponentType.ControlSurface9:
                    return 9;

                case ComponentType.ControlSurface10:
                    return 10;

                case ComponentType.ControlSurface11:
                    return 11;

                case ComponentType.ControlSurface12:
                    return 12;
                
                // The numbering jumps from 12 to 128 here; the result is the number carried in the
                // member name, not a running position in the series.
                case ComponentType.ControlSurface128:
                    return 128;
                case ComponentType.ControlSurface129:
                    return 129;
                case ComponentType.ControlSurface130:
                    return 130;
                
                
                case ComponentType.ChannelView1:
                    return 1;
                
                case ComponentType.ChannelView2:
                    return 2;
                  
                // The plain MeterBridge value counts as the first screen, and its series continues
                // with MeterBridgeScreen2.
                case ComponentType.MeterBridge:
                    return 1;

                case ComponentType.MeterBridgeScreen2:
                    return 2;

                case ComponentType.MeterBridgeScreen3:
                    return 3;

                case ComponentType.MeterBridgeScreen4:
                    return 4;

                case ComponentType.MeterBridgeScreen5:
                    return 5;

                case ComponentType.MeterBridgeScreen6:
                    return 6;

                case ComponentType.MeterBridgeScreen7:
                    return 7;

                case ComponentType.MeterBridgeScreen8:
                    return 8;

                case ComponentType.MeterBridgeScreen9:
                    return 9;

                case ComponentType.MeterBridgeScreen10:
                    return 10;

                case ComponentType.MeterBridgeScreen11:
                    return 11;

                case ComponentType.MeterBridgeScreen12:
                    return 12;

                // Main meter bridges have their own count from 1, separate from the meter bridge
                // screens.
                case ComponentType.MainMeterBridge1:
                    return 1;
                
                case ComponentType.MainMeterBridge2:
                    return 2;
                
                case ComponentType.MainMeterBridge3:
                    return 3;

                // Any value not listed above, such as ComponentType.UnSet, has no instance number
                // and gives null.
                default:
                    return null;
            }
        }

    }
}
