/*
 * Combines the per-console mute grouping master switch and its setup switch on one control. Two
 * helpers are bound to "MuteGroupingMasterSwitch" and "MuteGroupingMasterSetupSwitch" for this
 * strip. Their LED states are cached, and UpdateDisplay shows the setup state while it is active,
 * otherwise the master state. Input sends switch events to whichever helper is active, and the
 * master helper's prepare data sets this function's input and output validity.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigner Function for the mute grouping master switch and its setup switch.
    /// </summary>
    public class TemplateSerializer : AssignerFunction
    {
        private AutoEventAssignerControl masterSwitchControl;
        private AutoEventAssignerControl masterSetupSwitchControl;
        /// <summary>
        /// Both cached states start Off, so until the helpers report, the master state is shown and
        /// presses go to the master switch.
        /// </summary>
        private LedStatus masterStatus = LedStatus.Off;
        private LedStatus setupStatus = LedStatus.Off;

        public TemplateSerializer(string funcName, int regular, AssignerRegularity regularity, int strip)
            : base(funcName, regularity, regular, strip, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            masterSwitchControl = new AutoEventAssignerControl(funcName + "_MasterSwitchCtrl", AssignerRegularity.PerConsole, 0, 0);
            masterSetupSwitchControl = new AutoEventAssignerControl(funcName + "_MasterSetupSwitchControl", AssignerRegularity.PerConsole, 0, 0);
            masterSwitchControl.PrepareChanged += MasterPrepareChanged;
            masterSwitchControl.DisplayChanged += MasterDisplayChanged;
            masterSetupSwitchControl.DisplayChanged += SetupDisplayChanged;
            Assigner.TheAssigner.AssignByName(masterSwitchControl, "MuteGroupingMasterSwitch", AssignerRegularity.PerConsole, 0, strip, AssignerFunctionLocation.Here);
            Assigner.TheAssigner.AssignByName(masterSetupSwitchControl, "MuteGroupingMasterSetupSwitch", AssignerRegularity.PerConsole, 0, strip, AssignerFunctionLocation.Here);
        }
        private void MasterPrepareChanged(object sender, PrepareEventArgs e)
        {
            // Only the validity of the master switch is copied; the setup switch's prepare data is
            // not subscribed to.
            this.SetOutputValidity(e.OutputValid, true);
            this.SetInputValidity(e.InputValid, true);
        }

        private void MasterDisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs r = e as LedValueEventArgs;
            // Non-LED display events are ignored and the last cached state is kept.
            if (r != null)
            {
                masterStatus = r.LedStatus;
                UpdateDisplay();
            }
        }

        private void SetupDisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs r = e as LedValueEventArgs;
            if (r != null)
            {
                setupStatus = r.LedStatus;
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Setup wins whenever it is anything other than NotSet or Off. For example, setup Off and
        /// master On shows On, while setup On and master Off shows the setup On.
        /// </summary>
        private void UpdateDisplay()
        {
            // Show the master state while the setup state is not available or off.
            if (setupStatus == LedStatus.NotSet || setupStatus == LedStatus.Off)
            {
                this.SendToDisplays(LedValueEventArgs.Create(masterStatus));
            }
            else
            {
                this.SendToDisplays(LedValueEventArgs.Create(setupStatus));
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs)
            {
                // This tests only for Off, whereas UpdateDisplay also treats NotSet as inactive.
                // With setup NotSet the LED shows the master state, but a press is still sent to
                // the setup switch control.
                if (this.setupStatus != LedStatus.Off)
                {
                    masterSetupSwitchControl.Send(e);
                }
                else
                {
                    masterSwitchControl.Send(e);
                }
            }
        }
    }
}
