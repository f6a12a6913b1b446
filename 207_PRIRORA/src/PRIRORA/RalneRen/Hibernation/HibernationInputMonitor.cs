/*
 * Watches input inactivity and maps the elapsed idle time to hibernation states, reading the
 * partial and full thresholds from time functions. Control room core builds use local screen saver
 * time functions. Other builds use the tile hibernation times on the control surface, which carry
 * the same names that HibernationFunctions creates.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.InputMonitor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Hibernation
{
    public class HibernationInputMonitor : InputMonitor<HibernationState>
    {
        public HibernationInputMonitor(InputInactivityCounter inputMonitor, HibernationSource hibernationSource)
            : base (inputMonitor, hibernationSource)
        {
            // The assertion runs only after the base constructor has already received the
            // argument.
            PriroraAssert.Assert(inputMonitor != null, "HibernationInputMonitor provided null InputMonitor parameter");

            if (Options.Options.IsControlRoomCoreFamily)
            {
                RegisterInputTimeFunctionForState(HibernationState.Partial, new NetworkFunctionId("ScreenSaverPartialHibernationTime", regularity: AssignerRegularity.PerConsole, 0, 0, location: AssignerFunctionLocation.Here));
                RegisterInputTimeFunctionForState(HibernationState.Full, new NetworkFunctionId("ScreenSaverTime", regularity: AssignerRegularity.PerConsole, 0, 0, location: AssignerFunctionLocation.Here));
            }
            else
            {
                RegisterInputTimeFunctionForState(HibernationState.Partial, new NetworkFunctionId("PartialTileHibernationTime", regularity: AssignerRegularity.PerConsole, 0, 0, location: AssignerFunctionLocation.ControlSurface));
                RegisterInputTimeFunctionForState(HibernationState.Full, new NetworkFunctionId("FullTileHibernationTime", regularity: AssignerRegularity.PerConsole, 0, 0, location: AssignerFunctionLocation.ControlSurface));
            }
        }
    }
}
