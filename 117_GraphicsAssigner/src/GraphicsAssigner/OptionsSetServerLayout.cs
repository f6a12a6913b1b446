using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Master switch code for mute groups
    /// </summary>
    public class OptionsSetServerLayout : AssignerFunction
    {
        private AutoEventAssignerControl masterSwitch;
        private AutoEventAssignerControl setupSwitch;
        /// <summary>
        /// Both statuses start Off, so switch input goes to the master switch until the setup
        /// switch reports otherwise.
        /// </summary>
        private LedStatus masterStatus = LedStatus.Off;
        private LedStatus setupStatus = LedStatus.Off;


        /// <summary>
        /// Initialises a new instance of the 
        /// <see cref="GraphicsAssigner.OptionsSetServerLayout"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="signalNumber">Signal number.</param>
        /// <param name="regularity">Regularity.</param>
        /// <param name="function">Function.</param>
        public OptionsSetServerLayout(string name, int signalNumber,
                              AssignerRegularity regularity,
                              int function) : base(
            name, regularity, signalNumber, function, DisplayAs.DisplayAsInt, null,
            InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
            LedColourType.NotSet, true)
        {
            this.masterSwitch = new AutoEventAssignerControl
                (name + "_MasterSwitchCtrl",
                 AssignerRegularity.PerConsole, 0, 0);
            
            this.setupSwitch = new AutoEventAssignerControl
                (name + "_MasterSetupSwitchControl", 
                 AssignerRegularity.PerConsole, 0, 0);
            
            // Observe helper events
            this.masterSwitch.PrepareChanged += this.OnMasterPrepareChanged;
            // Both switches feed one shared display, so each handler stores its own status and
            // then redraws from both.
            this.masterSwitch.DisplayChanged += this.OnMasterDisplayChanged;
            this.setupSwitch.DisplayChanged += this.OnSetupDisplayChanged;
            
            // Connect to helper control
            Assigner.TheAssigner.AssignByName
                (this.masterSwitch, "MuteGroupingMasterSwitch",
                 AssignerRegularity.PerMuteGroup, 0, function,
                 AssignerFunctionLocation.Here);

            // The setup switch is assigned to its own location, so it can light and take input
            // separately from the master switch.
            Assigner.TheAssigner.AssignByName
                (this.setupSwitch, "MuteGroupingMasterSetupSwitch",
                 AssignerRegularity.PerConsole, 0, function,
                 AssignerFunctionLocation.Here);
        }
        
        /// <summary>
        /// Copies the validity of the master switch.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Value.</param>
        private void OnMasterPrepareChanged(object sender, PrepareEventArgs e)
        {
            // Output and input validity follow the master switch only; the setup switch never
            // changes them.
            this.SetOutputValidity(e.OutputValid, true);
            this.SetInputValidity(e.InputValid, true);
        }
        
        /// <summary>
        /// Records the LED status of the master switch.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="value">Value.</param>
        private void OnMasterDisplayChanged(object sender, ValueEventArgs value)
        {
            // Display changes that are not LED values are ignored, and the stored status stays as
            // it was.
            LedValueEventArgs led = value as LedValueEventArgs;
            if (led != null)
            {
                this.masterStatus = led.LedStatus;
                this.UpdateDisplay();
            }
        }
        
        /// <summary>
        /// Records the LED status of the setup switch.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="value">Value.</param>
        private void OnSetupDisplayChanged(object sender, ValueEventArgs value)
        {
            LedValueEventArgs led = value as LedValueEventArgs;
            if (led != null)
            {
                this.setupStatus = led.LedStatus;
                this.UpdateDisplay();
            }
        }
        
        /// <summary>
        /// Shows the setup status while it is active, otherwise the master status.
        /// </summary>
        private void UpdateDisplay()
        {
            // Setup takes priority whenever it shows a real state; Unknown and Off both fall back
            // to the master status.
            if (this.setupStatus != LedStatus.NotSet &&
                this.setupStatus != LedStatus.Off)
            {
                this.SendToDisplays(this.setupStatus.ToLedValueEventArgs());
            }
            else
            {
                this.SendToDisplays(this.masterStatus.ToLedValueEventArgs());
            }
        }
        
        /// <summary>
        /// For this class, only SwitchValueEventArgs are interesting.
        /// Pass to the setup switch while it is active, otherwise to the master switch.
        /// </summary>
        /// <param name="e">value to send</param>
        protected override void 
            Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs)
            {
                // This test differs from the display rule: an Unknown setup status still sends
                // input to the setup switch, while the display shows the master status.
                if (this.setupStatus != LedStatus.Off)
                {
                    this.setupSwitch.Send(e);
                }
                else
                {
                    this.masterSwitch.Send(e);
                }
            }
        }
    }
}
