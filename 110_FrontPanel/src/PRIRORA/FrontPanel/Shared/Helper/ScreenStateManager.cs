/*
 * Decides which screens should be off and pushes that set to the power and brightness helpers. It
 * tracks two flags fed by assigner events, hibernating and tile image stowed, plus the standby
 * switch function it owns. UpdateStub recomputes the screen set whenever either flag, the standby
 * value or the screen configuration changes. Stowing forces standby on and enables the switch's
 * input, while unstowing disables that input and forces standby off. Screens that support VCP
 * power states go to the power-state applier and the rest to the brightness manager, and the
 * combined ids are published on a read-only string list function.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    public class ScreenStateManager
    {
        private static readonly SeverityTraceSource TRACE = new SeverityTraceSource("ScreenStateManager");

        /// <summary>
        /// Both entries keep the LED lit, so an off status shows white and an on status shows
        /// yellow rather than going dark.
        /// </summary>
        private static readonly Dictionary<LedStatus, LedValueEventArgs> colorEnabled =
            new Dictionary<LedStatus, LedValueEventArgs>
            {
                {LedStatus.Off, LedValueEventArgs.Create(LedStatus.On, LedColourType.White, LedColourType.NotSpecified)},
                {LedStatus.On, LedValueEventArgs.Create(LedStatus.On, LedColourType.Yellow, LedColourType.NotSpecified)}
            };

        private readonly ScreenPowerStateApplier screenPowerStateApplier;

        private readonly ScreenBrightnessManager screenBrightnessManager;

        // Map the TURN OFF SCREEN buttons. Shouldn't be available for assignment outside Front Panel Client.
        private readonly ScreenInStandbyGenericFunction activeScreenInStandby;

        /// <summary>
        /// Publishes the ids of the screens currently turned off, as computed in UpdateStub.
        /// </summary>
        private readonly ReadonlyStringListAssignerFunction namesTurnedOffScreens;

        /// <summary>
        /// This flag and the stowed flag below change only in the event handlers and are read in
        /// UpdateStub.
        /// </summary>
        private bool hibernating;

        private bool tileImageStowed;

        public ScreenStateManager(ScreenPowerStateApplier screenPowerStateApplier,
            ScreenBrightnessManager screenBrightnessManager)
        {
            PriroraAssert.Assert(screenPowerStateApplier != null, "Invalid ScreenPowerStateApplier.");
            PriroraAssert.Assert(screenBrightnessManager != null, "Invalid screenBrightnessManager.");

            this.screenPowerStateApplier = screenPowerStateApplier;
            this.screenBrightnessManager = screenBrightnessManager;

            activeScreenInStandby = new ScreenInStandbyGenericFunction("ScreenInStandbyGenericFunction", this);
            namesTurnedOffScreens = new ReadonlyStringListAssignerFunction(
                "ScreensInStandbyStringListAssignerFunction", AssignerRegularity.Screen, 0, 0);

            // Mirrors the standby function under the Mapped name, translating its LED status
            // through colorEnabled.
            new MappedLedValueSwitch("ScreenInStandbyGenericFunction", AssignerRegularity.Screen, 0, 0,
                "Mapped.ScreenInStandbyGenericFunction", colorEnabled);

            var tilesStowedAssignerControl = new EventAssignerControl("TcrPowerTile.Console.Stowed.Latch",
                AssignerRegularity.Screen,
                0,
                0);
            tilesStowedAssignerControl.DisplayChanged += ReplacePage;

            var screenHibernatingAssignerControl = new EventAssignerControl("ScreenPower.ScreensAreHibernatingCtrl",
                AssignerRegularity.Screen, 0, 0);
            screenHibernatingAssignerControl.DisplayChanged += DeployCommand;
            Assigner.TheAssigner.AssignByName(screenHibernatingAssignerControl,
                "ScreensAreHibernatingAssignerFunction", AssignerRegularity.Screen, 0, 0,
                AssignerFunctionLocation.AssignerProfile);

            // Configuration edits also trigger a recompute, so new or re-enabled screens pick up
            // the current state.
            ScreenConfiguration.Instance.OnScreenChanged += BatchBuildEmulator;
        }

        private void BatchBuildEmulator(ScreenSettings settings, ScreenOperation operation)
        {
            // Only these four operations recompute; any other operation leaves the last applied
            // set in place.
            if (operation == ScreenOperation.Added || operation == ScreenOperation.Updated ||
                operation == ScreenOperation.Enabled || operation == ScreenOperation.Disabled)
            {
                UpdateStub();
            }
        }

        public void InStandbyChanged()
        {
            TRACE.TraceEvent(TraceEventType.Verbose, 0, "Standby mode changed to {0}",
                activeScreenInStandby.CurrentBoolValue.BoolValue);
            UpdateStub();
        }

        private void DeployCommand(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                TRACE.TraceEvent(TraceEventType.Warning, 0, "Hibernated Changed received invalid argument {0}.",
                    e);
                return;
            }

            // Only LedStatus.On counts as hibernating; any other status clears the flag.
            hibernating = ledValueEventArgs.LedStatus == LedStatus.On;
            TRACE.TraceEvent(TraceEventType.Verbose, 0, "Screen Hibernating state set to {0}", hibernating);
            // The brightness manager gets the hibernation state before UpdateStub hands it the
            // standby list.
            screenBrightnessManager.SetHibernationState(hibernating);

            UpdateStub();
        }

        private void ReplacePage(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                TRACE.TraceEvent(TraceEventType.Warning, 0, "Stowed Changed received invalid argument {0}.",
                    e);
                return;
            }

            // Only LedStatus.On counts as stowed; any other status clears the flag.
            tileImageStowed = ledValueEventArgs.LedStatus == LedStatus.On;
            TRACE.TraceEvent(TraceEventType.Verbose, 0, "Screen Stowed state set to {0}", tileImageStowed);

            // When stowing, standby is set true before input is enabled; when unstowing, input is
            // disabled before standby is set false.
            if (tileImageStowed)
            {
                activeScreenInStandby.SetValue(BoolValueEventArgs.True, false, FunctionNewValueOrigin.Programmed);
                activeScreenInStandby.GenericAssignerFunction.SetInputValidity(InputValidity.Enabled);
            }
            else
            {
                activeScreenInStandby.GenericAssignerFunction.SetInputValidity(InputValidity.Disabled);
                activeScreenInStandby.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Programmed);
            }
        }

        private void UpdateStub()
        {
            // Standby applies if the tiles are stowed or the switch is on, so stowed with the
            // switch off still counts.
            var screenIsInStandbyChecksValid = tileImageStowed || activeScreenInStandby.CurrentBoolValue.BoolValue;

            var screens = new List<ScreenSettings>();
            foreach (var screen in ScreenConfiguration.Instance.GetScreens())
            {
                // Hibernation is checked first, so each screen is added at most once: while
                // hibernating, a screen with both flags comes in through the first branch,
                // otherwise through the standby branch.
                if (screen.TurnOffOnHibernate && hibernating)
                {
                    TRACE.TraceEvent(TraceEventType.Verbose, 0,
                        "Screen {0} supports hibernating and console is currently hibernating", screen.DeviceId);
                    screens.Add(screen);
                }
                else if (screen.TurnOffOnStandby && screenIsInStandbyChecksValid)
                {
                    TRACE.TraceEvent(TraceEventType.Verbose, 0,
                        "Screen {0} supports standby and console is currently in standby", screen.DeviceId);
                    screens.Add(screen);
                }
            }

            var vcpStandbyIds = new List<string>();
            var powerStandbyIds = new List<string>();
            foreach (var screen in screens)
            {
                // For example, screens A (VCP) and B (no VCP) both qualifying give vcpStandbyIds
                // [A] and powerStandbyIds [B].
                if (screen.SupportsVCPPowerStates)
                {
                    vcpStandbyIds.Add(screen.DeviceId);
                }
                else
                {
                    powerStandbyIds.Add(screen.DeviceId);
                }
            }

            // Both helpers receive the full current lists on every call, including empty lists
            // when no screen qualifies.
            screenPowerStateApplier.DisposeGroup(vcpStandbyIds);
            screenBrightnessManager.SetScreensToStandby(powerStandbyIds);

            // Published order is power-standby ids first, then VCP ids, giving [B, A] for the
            // example above.
            var allIds = powerStandbyIds.Concat(vcpStandbyIds).ToList();
            namesTurnedOffScreens.SendValue(allIds);
        }
    }
}
