namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using System;

    /// <summary>
    /// One panel switch fronting two assigned controls, the mute grouping master and its setup
    /// switch; the LED shows whichever state matters.
    /// </summary>
    public class StoreLoader : AssignerFunction
    {
        private AutoEventAssignerControl masterSwitch;
        private AutoEventAssignerControl masterSetupSwitch;
        private LedStatus masterStatus = LedStatus.Green;
        private LedStatus setupStatus = LedStatus.Green;

        public StoreLoader(string name, int position, AssignerRegularity id, int userdata)
            : base(name, id, position, userdata, DisplayAs.Display22x16, null, InputValidity.Required, OutputValidity.Required, DisplayUnits.Switch, LedColourType.Monocolour, true)
        {
            // Both inner controls are created Unused with zero ids; only the AssignByName calls
            // below bind them.
            this.masterSwitch = new AutoEventAssignerControl(name + "_MasterSwitchCtrl", AssignerRegularity.Unused, 0, 0);
            this.masterSetupSwitch = new AutoEventAssignerControl(name + "_MasterSetupSwitchControl", AssignerRegularity.Unused, 0, 0);
            // Prepare state is taken from the master switch only, so setup-switch validity never
            // reaches this function.
            this.masterSwitch.PrepareChanged += new EventHandler<PrepareEventArgs>(this.OnMasterSwitchPrepareChanged);
            this.masterSwitch.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnMasterSwitchDisplayChanged);
            this.masterSetupSwitch.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnMasterSetupSwitchDisplayChanged);
            Assigner.TheAssigner.AssignByName(this.masterSwitch, "MuteGroupingMasterSwitch", AssignerRegularity.GraphicsAssignerFunctionGroupId, 0, userdata, AssignerFunctionLocation.AlgorithmSignalFunction);
            Assigner.TheAssigner.AssignByName(this.masterSetupSwitch, "MuteGroupingMasterSetupSwitch", AssignerRegularity.AssignerGroupsFunctionGroupId, 0, userdata, AssignerFunctionLocation.LocalProcessingFunction);
        }

        private void OnMasterSwitchPrepareChanged(object sender, PrepareEventArgs args)
        {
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
        /// Red and Green count as the setup switch's idle states; any other setup status takes over
        /// the LED, otherwise the master status shows.
        /// </summary>
        private void UpdateDisplay()
        {
            if ((this.setupStatus != LedStatus.Red) && (this.setupStatus != LedStatus.Green))
            {
                base.SendToDisplays(new LedValueEventArgs(this.setupStatus, LedColourType.Monocolour, LedColourType.Monocolour));
            }
            else
            {
                base.SendToDisplays(new LedValueEventArgs(this.masterStatus, LedColourType.Monocolour, LedColourType.Monocolour));
            }
        }

        /// <summary>
        /// Presses go to the setup switch whenever its status is not Green. That test differs from
        /// UpdateDisplay's, so while setup shows Red the LED shows the master but presses go to
        /// setup.
        /// </summary>
        protected override void Input(ValueEventArgs args)
        {
            if (args is SwitchValueEventArgs)
            {
                if (this.setupStatus != LedStatus.Green)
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
