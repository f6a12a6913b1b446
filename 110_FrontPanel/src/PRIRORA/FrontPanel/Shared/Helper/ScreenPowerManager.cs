using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    /// <summary>
    /// Manages the current state of the Screen Power - Screen dimming (very low brightness, not turning screen backlight off)
    /// or Screen Dispose (display standdown state - blank, but not in standby state)
    /// </summary>
    public class ScreenPowerManager
    {
        private readonly ScreenPowerStateApplier activeManager;
        private readonly ScreenInStandbyGenericFunction ScreenDispend;

        /// <summary>
        /// Led Colours for Screen Dispose control illuminate options
        /// </summary>
        private readonly Dictionary<LedStatus, LedValueEventArgs> optionsCollection = new Dictionary<LedStatus, LedValueEventArgs>()
        {
            // In case of ScreenDispose we need to observe  two led control colors
            { LedStatus.Yellow, new LedValueEventArgs(LedStatus.Yellow, LedColourType.Yellow, LedColourType.Black) },
            { LedStatus.Green, new LedValueEventArgs(LedStatus.Yellow, LedColourType.Green, LedColourType.Black) }
        };

        /// <summary>
        /// Screens are currently hibernating
        /// </summary>
        private bool hibernating;

        /// <summary>
        /// Console is currently stowed
        /// </summary>
        private bool stowed;

        private static readonly SeverityTraceSource SeveritySource = new SeverityTraceSource("ScreenPowerManager", SourceLevels.Warning);
        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenPowerManager" /> class.
        /// </summary>
        public ScreenPowerManager(ScreenPowerStateApplier screenPowerStateApplier)
        {
            this.activeManager = screenPowerStateApplier;
            // The standby function is created before any handler below is subscribed, because
            // StowedChanged and UpdateScreenPowerState both dereference it.
            ScreenDispend = new ScreenInStandbyGenericFunction("ScreenInStandbyGenericFunction", this);

            // the this.ScreenDispend (GenericFunction) uses led colours led on button switch (possible two colors)
            new MappedLedValueSwitch("ScreenInStandbyGenericFunction", AssignerRegularity.TransientPersistent, 0, 0, "Mapped.ScreenInStandbyGenericFunction", this.optionsCollection);

            AssignerLib.EventAssignerControl stowedControl = new AssignerLib.EventAssignerControl("TcrPowerTile.Console.Stowed.Latch", AssignerRegularity.TransientPersistent, 0, 0);
            stowedControl.DisplayChanged += StowedChanged;

            AssignerLib.EventAssignerControl screensInHibernationCtrl = new AssignerLib.EventAssignerControl("screensInHibernationCtrl", AssignerRegularity.TransientPersistent, 0, 0);
            screensInHibernationCtrl.DisplayChanged += HibernatedChanged;
            // Links the hibernation control to the hibernating function by name, so
            // HibernatedChanged receives its led status updates.
            AssignerLib.Assigner.TheAssigner.AssignByName(screensInHibernationCtrl, "ScreensAreHibernatingAssignerFunction", AssignerRegularity.TransientPersistent, 0, 0, AssignerFunctionLocation.AssignableControlProducerAssignerFunction);
            Singleton<ScreenConfiguration>.Instance.OnScreenChanged += ScreenChanged;
        }

        private void ScreenChanged(ScreenSettings settings, ScreenOperation operation)
        {
            // Only the horizontal and vertical layout operations re-evaluate power, and all other
            // screen operations are ignored.
            if (operation == ScreenOperation.HorizontalLeft ||
                operation == ScreenOperation.HorizontalRight ||
                operation == ScreenOperation.Vertical)
            {
                UpdateScreenPowerState();
            }
        }

        /// <summary>
        /// Called when the standby button value changes. It re-evaluates power using the button's
        /// current value.
        /// </summary>
        public void InStandbyChanged()
        {
            SeveritySource.TraceEvent(TraceEventType.Verbose, 0, "Standby mode changed to {0}", this.ScreenDispend.CurrentBoolValue.BoolValue);
            UpdateScreenPowerState();
        }

        /// <summary>
        /// Hibernated Changed handler - Screens entered/left hibernation
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ValueEventArgs" /> instance containing the event data.</param>
        private void HibernatedChanged(object sender, ValueEventArgs e)
        {
            // Arguments that are not LedValueEventArgs are logged and dropped, so the last known
            // hibernating state is kept.
            LedValueEventArgs args = e as LedValueEventArgs;
            if (args == null)
            {
                SeveritySource.TraceEvent(TraceEventType.Warning, 0, "Hibernated Changed received invalid argument {0}.", e);
                return;
            }

            // Hibernating is true only for a yellow led status. Every other status counts as
            // awake.
            this.hibernating = args.LedStatus == LedStatus.Yellow;
            SeveritySource.TraceEvent(TraceEventType.Verbose, 0, "Screen Hibernating state set to {0}", this.hibernating);
            UpdateScreenPowerState();
        }

        /// <summary>
        /// Stowed Changed handler - Screen stowed/out of stowed position
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ValueEventArgs" /> instance containing the event data.</param>
        private void StowedChanged(object sender, ValueEventArgs e)
        {
            // Arguments that are not LedValueEventArgs are logged and dropped, leaving stowed and
            // the standby button unchanged.
            LedValueEventArgs args = e as LedValueEventArgs;
            if (args == null)
            {
                SeveritySource.TraceEvent(TraceEventType.Warning, 0, "Stowed Changed received invalid argument {0}.", e);
                return;
            }

            // Stowed is derived only from a yellow led status. Any other status, green included,
            // counts as not stowed. This handler does not call UpdateScreenPowerState itself and
            // leaves the power update to whatever the SetValue calls below trigger.
            this.stowed = args.LedStatus == LedStatus.Yellow;
            SeveritySource.TraceEvent(TraceEventType.Verbose, 0, "Screen Stowed state set to {0}", this.stowed);

            // Stowing forces standby on before the button input is marked active. Unstowing marks
            // it not available before clearing standby, so the button is locked while the console
            // is stowed and the light shows standby for as long as it is.
            if (stowed)
            {
                this.ScreenDispend.SetValue(BoolValueEventArgs.True);
                this.ScreenDispend.GenericAssignerFunction.SetInputValidity(InputValidity.Active, true);
            }
            else
            {
                this.ScreenDispend.GenericAssignerFunction.SetInputValidity(InputValidity.InactiveNotAvailable, true);
                this.ScreenDispend.SetValue(BoolValueEventArgs.False);
            }
        }

        /// <summary>
        /// Update the screen power level based on Screen power modes, if Console stowed, Hibernated or Screen Dispended
        /// </summary>
        private void UpdateScreenPowerState()
        {
            // Screens go off when any one of stowed, standby pressed or hibernating is set, and on
            // only when all three are clear, so clearing one source alone does not bring them
            // back.
            if (stowed || this.ScreenDispend.CurrentBoolValue.BoolValue == true || hibernating)
            {
                SeveritySource.TraceEvent(TraceEventType.Verbose, 0, "UpdateScreenPowerState Off");
                // NavigateLine(true) powers the screens off and NavigateLine(false) powers them
                // back on.
                activeManager.NavigateLine(true);
            }
            else
            {
                SeveritySource.TraceEvent(TraceEventType.Verbose, 0, "UpdateScreenPowerState On");
                activeManager.NavigateLine(false);
            }
        }
    }
}
