/*
 * Screen saver monitor with a single timeout, for the On state, taken from the ScreenSaverTime
 * function; it reports On once inactivity exceeds that time and the default state otherwise.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.InputMonitor;

namespace PRIRORA.RalneRen.ScreenSaver
{
    public class TileScreenSaverMonitor : InputMonitor<TileScreenSaverState>
    {
        public TileScreenSaverMonitor(InputInactivityCounter inputMonitor, HibernationSource hibernationSource)
            : base(inputMonitor, hibernationSource)
        {
            RegisterInputTimeFunctionForState(TileScreenSaverState.On, new NetworkFunctionId("ScreenSaverTime", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here));
        }
    }
}
