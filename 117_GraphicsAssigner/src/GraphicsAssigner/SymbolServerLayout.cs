namespace GraphicsAssigner
{
    using System.Diagnostics;
    using PRIRORA.CmdInterp;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// Implimenation of the GraphicsAssigner MultiplePathSelectorFunction type interface.
    /// This class allows for selecting between the master &amp; slave range
    /// information and sending that information to any object that is
    /// expecting it.
    /// </summary>
    public class SymbolServerLayout : AssignerFunction
    {
        /// <summary>
        /// Trace source.
        /// </summary>
        public static readonly SeverityTraceSource syncObjectList = new SeverityTraceSource("MultiplePathSelectorFunction", SourceLevels.Information, true, false);

        /// <summary>
        /// Allows selection of the master range.
        /// </summary>
        private readonly AutoEventAssignerControl masterControl;

        /// <summary>
        /// Allows selection of the slave range.
        /// </summary>
        private readonly AutoEventAssignerControl slaveControl;

        /// <summary>
        /// Allows the user to choose if to use the master or slave
        /// range.
        /// </summary>
        private readonly AutoEventAssignerControl switchControl;

        /// <summary>
        /// Holds the last master range received.
        /// </summary>
        private RegularityRegularValueEventArgs lastMaster;

        /// <summary>
        /// Holds the last slave range received.
        /// </summary>
        private RegularityRegularValueEventArgs lastSlave;

        /// <summary>
        /// Holds if to use the slave range.
        /// </summary>
        private bool useSlave;

        /// <summary>
        /// Initializes a new instance of the SymbolServerLayout class.
        /// </summary>
        /// <param name="name">The osd name for this object.</param>
        /// <param name="rangeL">The function number to use for the left
        /// button.</param>
        /// <param name="rangeR">The function number to use for the right
        /// button.</param>
        /// <param name="switchId">The function number to use for
        /// the master/slave switch.</param>
        public SymbolServerLayout(string name, NetworkFunctionId rangeL, NetworkFunctionId rangeR, NetworkFunctionId switchId)
            : base(
                name,
                AssignerRegularity.Regions,
                0,
                0,
                DisplayAs.None,
                new RegularityRegularValueEventArgs(0, 0),
                InputValidity.Disallow,
                OutputValidity.Regardless,
                DisplayUnits.None,
                LedColourType.RedIsOn,
                true)
        {
            // Initialize the values, we can be sent an
            // event from the grapicsassigner before
            // the LastDisplayValue is ever set below.
            this.lastMaster = new RegularityRegularValueEventArgs();
            // SetRange skips a null target, so these fields must start out non-null or they would
            // never be filled.
            this.lastSlave = new RegularityRegularValueEventArgs();

            this.masterControl = new AutoEventAssignerControl(
                "Automatic",
                AssignerRegularity.RightPort,
                0,
                0);
            // The handler is attached before AssignById, so an event raised during assignment is
            // still received.
            this.masterControl.DisplayChanged += this.OnMasterChanged;

            Assigner.TheAssigner.AssignById(
                this.masterControl,
                rangeL,
                rangeL.Location);

            this.slaveControl = new AutoEventAssignerControl(
                "Automatic",
                AssignerRegularity.RightPort,
                0,
                0);
            this.slaveControl.DisplayChanged += this.OnSlaveChanged;

            Assigner.TheAssigner.AssignById(
                this.slaveControl,
                rangeR,
                rangeR.Location);

            this.switchControl = new AutoEventAssignerControl(
                "Automatic",
                AssignerRegularity.RightPort,
                0,
                0);
            this.switchControl.DisplayChanged += this.OnSwitchChanged;

            Assigner.TheAssigner.AssignById(
                this.switchControl,
                switchId,
                switchId.Location);
        }

        /// <summary>
        /// Receives and forwards the master range.
        /// </summary>
        /// <param name="sender">The calling object.</param>
        /// <param name="e">The event arguments.</param>
        private void OnMasterChanged(object sender, ValueEventArgs e)
        {
            // The stored range is updated before the output, so UpdateOutput sends the new value.
            this.SetRange(e, ref this.lastMaster);
            SymbolServerLayout.syncObjectList.TraceEvent(TraceEventType.Verbose, 0, "primary path changed");
            this.UpdateOutput();
        }

        /// <summary>
        /// Receives and forwards the slave range.
        /// </summary>
        /// <param name="sender">The calling object.</param>
        /// <param name="e">The event arguments.</param>
        private void OnSlaveChanged(object sender, ValueEventArgs e)
        {
            this.SetRange(e, ref this.lastSlave);
            SymbolServerLayout.syncObjectList.TraceEvent(TraceEventType.Verbose, 0, "secondary path changed");
            this.UpdateOutput();
        }

        /// <summary>
        /// Helper to convert and set data members.
        /// </summary>
        /// <param name="e">The event arguments to convert.</param>
        /// <param name="target">The data member to set.</param>
        private void SetRange(ValueEventArgs e, ref RegularityRegularValueEventArgs target)
        {
            RegularityRegularValueEventArgs range = e as RegularityRegularValueEventArgs;
            // Values that are not ranges are ignored, so the previous range is kept.
            if (range == null || target == null)
            {
                return;
            }

            target = range;
        }

        /// <summary>
        /// Receivers the switch state to choose master/slave.
        /// </summary>
        /// <param name="sender">The calling object.</param>
        /// <param name="e">The event arguments.</param>
        private void OnSwitchChanged(object sender, ValueEventArgs e)
        {
            SymbolServerLayout.syncObjectList.TraceEvent(TraceEventType.Verbose, 0, "path Selector changed");

            LedValueEventArgs led = e as LedValueEventArgs;
            // A missing or non-LED value selects the master range.
            this.useSlave = led != null && led.LedStatus != LedStatus.Off;

            // While the slave range is selected, input is disallowed, so user input only reaches
            // the master.
            this.SetInputValidity(
                this.useSlave ? InputValidity.Disallow : InputValidity.Regardless,
                true);

            this.UpdateOutput();
        }

        /// <summary>
        /// Allows the user to send input to the chosen
        /// range controls.
        /// </summary>
        /// <param name="e">The event that was sent to the input.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Input is forwarded unchanged to whichever control is currently selected.
            AutoEventAssignerControl con = this.useSlave ? this.slaveControl : this.masterControl;
            con.Send(e);
        }

        /// <summary>
        /// Sends the current output based on the current
        /// state of masters/slaves.
        /// </summary>
        private void UpdateOutput()
        {
            // Switching between master and slave immediately sends the stored range of the newly
            // selected side.
            this.SendToDisplays(this.useSlave ? this.lastSlave : this.lastMaster);
        }
    }
}
