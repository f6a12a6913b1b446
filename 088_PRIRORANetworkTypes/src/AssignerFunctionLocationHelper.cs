/*
 * Enumerates assigner function locations and maps instance numbers to them, following the same
 * patterns as the control location helper. The control surface enumerator depends on the
 * distributed control surface option and on the caller's flag. The meter bridge and core
 * enumerators always yield fixed sequences. The FromInstance methods map numbers to control
 * surface, main meter bridge and meter bridge locations, and unmatched numbers fall back to a
 * default.
 */
using System.Collections.Generic;

using Options;

namespace PRIRORA.NetworkTypes
{
    public static class AssignerFunctionLocationHelper
    {
        /// <summary>
        /// With both conditions true it yields fifteen locations, 1 to 12 and then 128 to 130, in
        /// that order; otherwise only the unnumbered ControlSurface. The option is read on each
        /// enumeration.
        /// </summary>
        public static IEnumerable<AssignerFunctionLocation> GetControlSurfaceFunctionLocations(bool hasDistributedControlSurface)
        {
            // & evaluates both operands; the outcome equals &&.
            if (Options.Options.SupportsDistributedControlSurface & hasDistributedControlSurface)
            {
                yield return AssignerFunctionLocation.ControlSurface1;
                yield return AssignerFunctionLocation.ControlSurface2;
                yield return AssignerFunctionLocation.ControlSurface3;
                yield return AssignerFunctionLocation.ControlSurface4;
                yield return AssignerFunctionLocation.ControlSurface5;
                yield return AssignerFunctionLocation.ControlSurface6;
                yield return AssignerFunctionLocation.ControlSurface7;
                yield return AssignerFunctionLocation.ControlSurface8;
                yield return AssignerFunctionLocation.ControlSurface9;
                yield return AssignerFunctionLocation.ControlSurface10;
                yield return AssignerFunctionLocation.ControlSurface11;
                yield return AssignerFunctionLocation.ControlSurface12;
                yield return AssignerFunctionLocation.ControlSurface128;
                yield return AssignerFunctionLocation.ControlSurface129;
                yield return AssignerFunctionLocation.ControlSurface130;
            }
            else
            {
                yield return AssignerFunctionLocation.ControlSurface;
            }
        }
        

        /// <summary>
        /// Ignores every option and always yields fifteen locations: MeterBridgeScreen1 to 12, then
        /// MainMeterBridgeScreen1 to 3.
        /// </summary>
        public static IEnumerable<AssignerFunctionLocation> GetMeterBridgeFunctionLocations()
        {
            yield return AssignerFunctionLocation.MeterBridgeScreen1;
            yield return AssignerFunctionLocation.MeterBridgeScreen2;
            yield return AssignerFunctionLocation.MeterBridgeScreen3;
            yield return AssignerFunctionLocation.MeterBridgeScreen4;
            yield return AssignerFunctionLocation.MeterBridgeScreen5;
            yield return AssignerFunctionLocation.MeterBridgeScreen6;
            yield return AssignerFunctionLocation.MeterBridgeScreen7;
            yield return AssignerFunctionLocation.MeterBridgeScreen8;
            yield return AssignerFunctionLocation.MeterBridgeScreen9;
            yield return AssignerFunctionLocation.MeterBridgeScreen10;
            yield return AssignerFunctionLocation.MeterBridgeScreen11;
            yield return AssignerFunctionLocation.MeterBridgeScreen12;
            yield return AssignerFunctionLocation.MainMeterBridgeScreen1;
            yield return AssignerFunctionLocation.MainMeterBridgeScreen2;
            yield return AssignerFunctionLocation.MainMeterBridgeScreen3;
        }

        /// <summary>
        /// Always exactly Core1 then Core2.
        /// </summary>
        public static IEnumerable<AssignerFunctionLocation> GetCoreFunctionLocations()
        {
            yield return AssignerFunctionLocation.Core1;
            yield return AssignerFunctionLocation.Core2;
        }

        /// <summary>
        /// 1 to 12 and 128 to 130 pick the matching numbered surface; anything else, such as 0 or
        /// 13, gives the unnumbered ControlSurface.
        /// </summary>
        public static AssignerFunctionLocation ControlSurfaceFunctionLocationFromInstance(int instance)
        {
            switch (instance)
            {
                case 1:
                    return AssignerFunctionLocation.ControlSurface1;
                case 2:
                    return AssignerFunctionLocation.ControlSurface2;
                case 3:
                    return AssignerFunctionLocation.ControlSurface3;
                case 4:
                    return AssignerFunctionLocation.ControlSurface4;
                case 5:
                    return AssignerFunctionLocation.ControlSurface5;
                case 6:
                    return AssignerFunctionLocation.ControlSurface6;
                case 7:
                    return AssignerFunctionLocation.ControlSurface7;
                case 8:
                    return AssignerFunctionLocation.ControlSurface8;
                case 9:
                    return AssignerFunctionLocation.ControlSurface9;
                case 10:
                    return AssignerFunctionLocation.ControlSurface10;
                case 11:
                    return AssignerFunctionLocation.ControlSurface11;
                case 12:
                    return AssignerFunctionLocation.ControlSurface12;
                case 128:
                    return AssignerFunctionLocation.ControlSurface128;
                case 129:
                    return AssignerFunctionLocation.ControlSurface129;
                case 130:
                    return AssignerFunctionLocation.ControlSurface130;
                default:
                    return AssignerFunctionLocation.ControlSurface;
            }
        }

        /// <summary>
        /// Has no case for 0, but 0 reaches default and gives MainMeterBridgeScreen1, the same
        /// result as the control location version's explicit case.
        /// </summary>
        public static AssignerFunctionLocation MainMeterBridgeFunctionLocationFromInstance(int instance)
        {
            switch (instance)
            {
                case 1:
                    return AssignerFunctionLocation.MainMeterBridgeScreen1;
                case 2:
                    return AssignerFunctionLocation.MainMeterBridgeScreen2;
                case 3:
                    return AssignerFunctionLocation.MainMeterBridgeScreen3;
                // Numbers above 3 or below 1 also select main screen 1.
                default:
                    return AssignerFunctionLocation.MainMeterBridgeScreen1;
            }
        }

        /// <summary>
        /// 1 to 12 give MeterBridgeScreen1 to 12; 0 and any unmatched number give
        /// MainMeterBridgeScreen1.
        /// </summary>
        public static AssignerFunctionLocation MeterBridgeFunctionLocationFromInstance(int instance)
        {
            switch (instance)
            {
                // Zero stands for the main meter bridge, not for a numbered meter bridge screen.
                case 0:
                    return AssignerFunctionLocation.MainMeterBridgeScreen1;
                case 1:
                    return AssignerFunctionLocation.MeterBridgeScreen1;
                case 2:
                    return AssignerFunctionLocation.MeterBridgeScreen2;
                case 3:
                    return AssignerFunctionLocation.MeterBridgeScreen3;
                case 4:
                    return AssignerFunctionLocation.MeterBridgeScreen4;
                case 5:
                    return AssignerFunctionLocation.MeterBridgeScreen5;
                case 6:
                    return AssignerFunctionLocation.MeterBridgeScreen6;
                case 7:
                    return AssignerFunctionLocation.MeterBridgeScreen7;
                case 8:
                    return AssignerFunctionLocation.MeterBridgeScreen8;
                case 9:
                    return AssignerFunctionLocation.MeterBridgeScreen9;
                case 10:
                    return AssignerFunctionLocation.MeterBridgeScreen10;
                case 11:
                    return AssignerFunctionLocation.MeterBridgeScreen11;
                case 12:
                    return AssignerFunctionLocation.MeterBridgeScreen12;
                default:
                    return AssignerFunctionLocation.MainMeterBridgeScreen1;
            }
        }
    }
}
