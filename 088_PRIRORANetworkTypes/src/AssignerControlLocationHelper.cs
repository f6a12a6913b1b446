/*
 * Maps between assigner control locations and numeric instances. The enumerators yield the channel
 * view or control surface locations that apply under the current Options flags; each flag is read
 * again every time enumeration starts, because these are iterator methods. GetApplicationIndex
 * turns a location into a number, and the FromInstance methods turn a number back into a control
 * surface, main meter bridge or meter bridge location. Unmatched values fall back to 1 or to a
 * default location.
 */
using System.Collections.Generic;

using Options;

namespace PRIRORA.NetworkTypes
{
    public static class AssignerControlLocationHelper
    {
        /// <summary>
        /// Yields ChannelView1 then ChannelView2 only when HasSeparateChannelViews is true;
        /// otherwise the sequence is empty.
        /// </summary>
        public static IEnumerable<AssignerControlLocation> GetChannelViewControlLocations()
        {
            // Checked when enumeration begins, not when the method is called, so a stored sequence
            // follows later changes to the option.
            if (Options.Options.HasSeparateChannelViews)
            {
                yield return AssignerControlLocation.ChannelView1;
                yield return AssignerControlLocation.ChannelView2;
            }
        }
        
        /// <summary>
        /// Checks only the enum value and ignores HasSeparateChannelViews, so it returns true even
        /// when GetChannelViewControlLocations would yield nothing.
        /// </summary>
        public static bool IsAChannelViewLocation(this AssignerControlLocation location)
        {
            return location == AssignerControlLocation.ChannelView1 ||
                   location == AssignerControlLocation.ChannelView2;
        }
        
        /// <summary>
        /// Yields fifteen numbered surfaces, 1 to 12 and then 128 to 130, when distributed surfaces
        /// are both supported and present; otherwise it yields the single unnumbered
        /// ControlSurface.
        /// </summary>
        public static IEnumerable<AssignerControlLocation> GetControlSurfaceControlLocations(bool hasDistributedControlSurface)
        {
            // The non-short-circuit & reads SupportsDistributedControlSurface even when
            // hasDistributedControlSurface is false; the result is the same as with &&.
            if (Options.Options.SupportsDistributedControlSurface & hasDistributedControlSurface)
            {
                yield return AssignerControlLocation.ControlSurface1;
                yield return AssignerControlLocation.ControlSurface2;
                yield return AssignerControlLocation.ControlSurface3;
                yield return AssignerControlLocation.ControlSurface4;
                yield return AssignerControlLocation.ControlSurface5;
                yield return AssignerControlLocation.ControlSurface6;
                yield return AssignerControlLocation.ControlSurface7;
                yield return AssignerControlLocation.ControlSurface8;
                yield return AssignerControlLocation.ControlSurface9;
                yield return AssignerControlLocation.ControlSurface10;
                yield return AssignerControlLocation.ControlSurface11;
                yield return AssignerControlLocation.ControlSurface12;
                yield return AssignerControlLocation.ControlSurface128;
                yield return AssignerControlLocation.ControlSurface129;
                yield return AssignerControlLocation.ControlSurface130;
            }
            else
            {
                // A one-element fallback, so callers that loop over surfaces still see exactly one
                // location.
                yield return AssignerControlLocation.ControlSurface;
            }
        }

        /// <summary>
        /// Returns the number in a numbered location's name, so ControlSurface129 gives 129 and
        /// MeterBridgeScreen7 gives 7. Every other location gives 1, among them ChannelView1, the
        /// unnumbered ControlSurface and all MainMeterBridgeScreen values.
        /// </summary>
        public static int GetApplicationIndex(this AssignerControlLocation location)
        {
            switch (location)
            {
                // ChannelView2 is the only channel view with its own case; ChannelView1 reaches
                // default and gets 1.
                case AssignerControlLocation.ChannelView2:
                    return 2;
                case AssignerControlLocation.ControlSurface1:
                    return 1;
                case AssignerControlLocation.ControlSurface2:
                    return 2;
                case AssignerControlLocation.ControlSurface3:
                    return 3;
                case AssignerControlLocation.ControlSurface4:
                    return 4;
                case AssignerControlLocation.ControlSurface5:
                    return 5;
                case AssignerControlLocation.ControlSurface6:
                    return 6;
                case AssignerControlLocation.ControlSurface7:
                    return 7;
                case AssignerControlLocation.ControlSurface8:
                    return 8;
                case AssignerControlLocation.ControlSurface9:
                    return 9;
                case AssignerControlLocation.ControlSurface10:
                    return 10;
                case AssignerControlLocation.ControlSurface11:
                    return 11;
                case AssignerControlLocation.ControlSurface12:
                    return 12;
                case AssignerControlLocation.ControlSurface128:
                    return 128;
                case AssignerControlLocation.ControlSurface129:
                    return 129;
                case AssignerControlLocation.ControlSurface130:
                    return 130;
                case AssignerControlLocation.MeterBridgeScreen1:
                    return 1;
                case AssignerControlLocation.MeterBridgeScreen2:
                    return 2;
                case AssignerControlLocation.MeterBridgeScreen3:
                    return 3;
                case AssignerControlLocation.MeterBridgeScreen4:
                    return 4;
                case AssignerControlLocation.MeterBridgeScreen5:
                    return 5;
                case AssignerControlLocation.MeterBridgeScreen6:
                    return 6;
                case AssignerControlLocation.MeterBridgeScreen7:
                    return 7;
                case AssignerControlLocation.MeterBridgeScreen8:
                    return 8;
                case AssignerControlLocation.MeterBridgeScreen9:
                    return 9;
                case AssignerControlLocation.MeterBridgeScreen10:
                    return 10;
                case AssignerControlLocation.MeterBridgeScreen11:
                    return 11;
                case AssignerControlLocation.MeterBridgeScreen12:
                    return 12;
                // So the index is never 0 or negative, whatever location is passed.
                default:
                    return 1;
            }
        }

        /// <summary>
        /// For 1 to 12 and 128 to 130 this undoes GetApplicationIndex; for example 5 gives
        /// ControlSurface5, which gives back 5. Any other number, such as 0 or 13, gives the
        /// unnumbered ControlSurface, and GetApplicationIndex then returns 1 for it.
        /// </summary>
        public static AssignerControlLocation ControlSurfaceControlLocationFromInstance(int instance)
        {
            switch (instance)
            {
                case 1:
                    return AssignerControlLocation.ControlSurface1;
                case 2:
                    return AssignerControlLocation.ControlSurface2;
                case 3:
                    return AssignerControlLocation.ControlSurface3;
                case 4:
                    return AssignerControlLocation.ControlSurface4;
                case 5:
                    return AssignerControlLocation.ControlSurface5;
                case 6:
                    return AssignerControlLocation.ControlSurface6;
                case 7:
                    return AssignerControlLocation.ControlSurface7;
                case 8:
                    return AssignerControlLocation.ControlSurface8;
                case 9:
                    return AssignerControlLocation.ControlSurface9;
                case 10:
                    return AssignerControlLocation.ControlSurface10;
                case 11:
                    return AssignerControlLocation.ControlSurface11;
                case 12:
                    return AssignerControlLocation.ControlSurface12;
                case 128:
                    return AssignerControlLocation.ControlSurface128;
                case 129:
                    return AssignerControlLocation.ControlSurface129;
                case 130:
                    return AssignerControlLocation.ControlSurface130;
                default:
                    return AssignerControlLocation.ControlSurface;
            }
        }

        /// <summary>
        /// Only 2 and 3 pick a screen other than MainMeterBridgeScreen1; 0, 1 and every other
        /// number, negative ones included, give screen 1.
        /// </summary>
        public static AssignerControlLocation MainMeterBridgeControlLocationFromInstance(int instance)
        {
            switch (instance)
            {
                // The explicit cases 0 and 1 give the same result as default.
                case 0:
                    return AssignerControlLocation.MainMeterBridgeScreen1;
                case 1:
                    return AssignerControlLocation.MainMeterBridgeScreen1;
                case 2:
                    return AssignerControlLocation.MainMeterBridgeScreen2;
                case 3:
                    return AssignerControlLocation.MainMeterBridgeScreen3;
                default:
                    return AssignerControlLocation.MainMeterBridgeScreen1;
            }
        }

        /// <summary>
        /// Instance 0 means the main meter bridge rather than a numbered screen. Numbers 1 to 12
        /// give MeterBridgeScreen1 to 12, and GetApplicationIndex maps those back to the same
        /// number.
        /// </summary>
        public static AssignerControlLocation MeterBridgeControlLocationFromInstance(int instance)
        {
            switch (instance)
            {
                // Because GetApplicationIndex gives MainMeterBridgeScreen1 the index 1, instance 0
                // comes back as 1 on a round trip.
                case 0:
                    return AssignerControlLocation.MainMeterBridgeScreen1;
                case 1:
                    return AssignerControlLocation.MeterBridgeScreen1;
                case 2:
                    return AssignerControlLocation.MeterBridgeScreen2;
                case 3:
                    return AssignerControlLocation.MeterBridgeScreen3;
                case 4:
                    return AssignerControlLocation.MeterBridgeScreen4;
                case 5:
                    return AssignerControlLocation.MeterBridgeScreen5;
                case 6:
                    return AssignerControlLocation.MeterBridgeScreen6;
                case 7:
                    return AssignerControlLocation.MeterBridgeScreen7;
                case 8:
                    return AssignerControlLocation.MeterBridgeScreen8;
                case 9:
                    return AssignerControlLocation.MeterBridgeScreen9;
                case 10:
                    return AssignerControlLocation.MeterBridgeScreen10;
                case 11:
                    return AssignerControlLocation.MeterBridgeScreen11;
                case 12:
                    return AssignerControlLocation.MeterBridgeScreen12;
                // Unknown numbers such as 13 fall back to the main meter bridge, the same as 0.
                default:
                    return AssignerControlLocation.MainMeterBridgeScreen1;
            }
        }
    }
}
