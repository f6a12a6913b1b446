namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Panel status component indicates on the control surface whether a panel is in shift mode or not.
    /// </summary>
    public class IconResolverRegistryTree : AssignerFunction
    {
        /// <summary>Automatic indicator control.</summary>
        private readonly AutoEventAssignerControl automaticControl;

        /// <summary>Shift possible indicator control.</summary>
        private readonly AutoEventAssignerControl shiftPossibleControl;

        /// <summary>Shift indicator control.</summary>
        private readonly AutoEventAssignerControl shiftControl;

        /// <summary>Flag indicating whether automatic is on.</summary>
        private bool automatic;

        /// <summary>Flag indicating whether shift possible is on.</summary>
        private bool shiftPossible;

        /// <summary>Flag indicating whether shift is on.</summary>
        private bool shift;

        /// <summary>
        /// Initializes a new instance of the <see cref="IconResolverRegistryTree" /> class.
        /// </summary>
        /// <param name="name">Assigner function name.</param>
        /// <param name="automaticId">Automatic indicator assigner function network number.</param>
        /// <param name="shiftPossibleId">Shift possible indicator assigner function network number.</param>
        /// <param name="shiftId">Shift indicator assigner function network number.</param>
        public IconResolverRegistryTree(string name, NetworkFunctionId automaticId, NetworkFunctionId shiftPossibleId, NetworkFunctionId shiftId) :
            base(name, AssignerRegularity.MasterUnassigned, 0, 0, DisplayAs.PanelStatus, LedValueEventArgs.Off, InputValidity.One, OutputValidity.Zero, DisplayUnits.Decibels, LedColourType.Yellow)
        {
            // Each control follows one remote indicator and reports its LED state through
            // DisplayChanged.
            this.automaticControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Local);
            this.automaticControl.DisplayChanged += this.AutomaticChanged;
            Assigner.TheAssigner.AssignById(this.automaticControl, automaticId, automaticId.Location);

            this.shiftPossibleControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Local);
            this.shiftPossibleControl.DisplayChanged += this.ShiftPossibleChanged;
            Assigner.TheAssigner.AssignById(this.shiftPossibleControl, shiftPossibleId, shiftPossibleId.Location);

            this.shiftControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Local);
            this.shiftControl.DisplayChanged += this.ShiftChanged;
            Assigner.TheAssigner.AssignById(this.shiftControl, shiftId, shiftId.Location);
        }

        /// <summary>
        /// Handles automatic changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void AutomaticChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs status = e as LedValueEventArgs;
            // A non-LED value counts as off, as do null values.
            this.automatic = status != null && status.LedStatus != LedStatus.Off;

            this.UpdateStatus();
        }

        /// <summary>
        /// Handles shift possible changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ShiftPossibleChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs status = e as LedValueEventArgs;
            this.shiftPossible = status != null && status.LedStatus != LedStatus.Off;

            this.UpdateStatus();
        }

        /// <summary>
        /// Handles shift changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ShiftChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs status = e as LedValueEventArgs;
            this.shift = status != null && status.LedStatus != LedStatus.Off;

            this.UpdateStatus();
        }

        /// <summary>
        /// Receives input values.
        /// </summary>
        /// <param name="e"><see cref="ValueEventArgs" /> that contains the event data.</param>
        protected override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// Recalculates state and sends to listeners.
        /// </summary>
        private void UpdateStatus()
        {
            // On only when automatic is on and either shift or shift possible is on; for example
            // automatic on, shift possible off, shift on gives On, and automatic off always gives
            // Off.
            this.SendToDisplays(this.automatic && (this.shiftPossible || this.shift) ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }
}
