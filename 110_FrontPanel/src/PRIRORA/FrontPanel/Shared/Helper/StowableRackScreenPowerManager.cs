/*
 * Keeps the screen-standby generic function in step with the console's stowed state. The
 * constructor creates the function and an auto control for the stowed power tile, whose display
 * changes drive OnStowedDisplayChanged. Stowing forces standby on, then marks the function's input
 * invalid. Unstowing restores valid input first, then clears standby. Values that are not bool are
 * traced at verbose level and ignored.
 */
using System.Diagnostics;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    public class StowableRackScreenPowerManager
    {
        private readonly ScreenInStandbyGenericFunction screenInStandbyFunction;

        public StowableRackScreenPowerManager()
        {
            screenInStandbyFunction = new ScreenInStandbyGenericFunction();

            // The control is kept alive only through its event subscription; the manager holds no
            // field for it.
            AutoEventAssignerControl stowedControl = new AutoEventAssignerControl("TcrPowerTile.Console.Power.Stowed");
            stowedControl.DisplayChanged += OnStowedDisplayChanged;
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ScreenPowerManager", SourceLevels.Information);

        private void OnStowedDisplayChanged(object sender, ValueEventArgs e)
        {
            BoolValueEventArgs boolArgs = e as BoolValueEventArgs;

            if (boolArgs == null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Invalid argument. Recieved {0}.", e);
                return;
            }

            bool stowed = boolArgs.BoolValue;

            s_trace.TraceEvent(TraceEventType.Verbose, 0, "Screen Stowed state set to {0}", stowed);

            if (stowed)
            {
                screenInStandbyFunction.SetValue(BoolValueEventArgs.True, false);
                screenInStandbyFunction.GenericAssignerFunction.SetInputValidity(InputValidity.Invalid, true);
            }
            else
            {
                screenInStandbyFunction.GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
                screenInStandbyFunction.SetValue(BoolValueEventArgs.False, false);
            }
        }
    }
}
