/*
 * An assigner function that fronts the per-console mute grouping master switch and its setup
 * switch through two private controls assigned by name. The master control's prepare events set
 * this function's validity. The LED states from both controls' display changes are cached and
 * merged by UpdateDisplay. Switch input goes to the setup control while its last LED state is not
 * On, and to the master control otherwise.
 */
namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using System;

    public class StoreLoader : AssignerFunction
    {
        private AutoEventAssignerControl masterSwitch;
        private AutoEventAssignerControl masterSetupSwitch;
        /// <summary>
        /// Both cached states start On, so until a display change arrives, input goes to the master
        /// switch.
        /// </summary>
        private LedStatus masterStatus = LedStatus.On;
        private LedStatus setupStatus = LedStatus.On;

        public StoreLoader(string name, int position, AssignerRegularity id, int userdata)
            : base(name, id, position, userdata, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            this.masterSwitch = new AutoEventAssignerControl(name + "_MasterSwitchCtrl", AssignerRegularity.NotSet, 0, 0);
            this.masterSetupSwitch = new AutoEventAssignerControl(name + "_MasterSetupSwitchControl", AssignerRegularity.NotSet, 0, 0);
            // Handlers are attached before the controls are assigned, so they receive events
            // raised from assignment onward.
            this.masterSwitch.PrepareChanged += new EventHandler<PrepareEventArgs>(this.OnMasterSwitchPrepareChanged);
            this.masterSwitch.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnMasterSwitchDisplayChanged);
            this.masterSetupSwitch.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnMasterSetupSwitchDisplayChanged);
            Assigner.TheAssigner.AssignByName(this.masterSwitch, "MuteGroupingMasterSwitch", AssignerRegularity.PerConsole, 0, userdata, AssignerFunctionLocation.Here);
            Assigner.TheAssigner.AssignByName(this.masterSetupSwitch, "MuteGroupingMasterSetupSwitch", AssignerRegularity.PerConsole, 0, userdata, AssignerFunctionLocation.Here);
        }

        private void OnMasterSwitchPrepareChanged(object sender, PrepareEventArgs args)
        {
            // Copies the master control's output and input validity onto this function. The setup
            // control's validity is not tracked.
            base.SetOutputValidity(args.OutputValid, true);
            base.SetInputValidity(args.InputValid, true);
        }

        private void OnMasterSwitchDisplayChanged(object sender, ValueEventArgs args)
        {
            LedValueEventArgs args2 = args as LedValueEventArgs;
            if (args2 != null)
            {
                this.masterStatus = args2.LedStatus;
                this.UpdateDisplay();
            }
        }

        private void OnMasterSetupSwitchDisplayChanged(object sender, ValueEventArgs args)
        {
            LedValueEventArgs args2 = args as LedValueEventArgs;
            if (args2 != null)
            {
                this.setupStatus = args2.LedStatus;
                this.UpdateDisplay();
            }
        }

        /// <summary>
        /// Sends setupStatus to the displays when the setup LED is not On, and masterStatus
        /// otherwise.
        /// </summary>
        private void UpdateDisplay()
        {
            if ((this.setupStatus != LedStatus.On) && (this.setupStatus != LedStatus.On))
            {
                base.SendToDisplays(LedValueEventArgs.Create(this.setupStatus, LedColourType.NotSet, LedColourType.NotSet));
            }
            else
            {
                base.SendToDisplays(LedValueEventArgs.Create(this.masterStatus, LedColourType.NotSet, LedColourType.NotSet));
            }
        }

        /// <summary>
        /// Only SwitchValueEventArgs are forwarded, unchanged. The target depends on the last LED
        /// state seen from the setup control, not on the input itself.
        /// </summary>
        protected override void Input(ValueEventArgs args)
        {
            if (args is SwitchValueEventArgs)
            {
                if (this.setupStatus != LedStatus.On)
                {
                    this.masterSetupSwitch.Send(args);
                }
                else
                {
                    this.masterSwitch.Send(args);
                }
            }
        }
    }
}
