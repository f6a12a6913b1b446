namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// Shows the primary or the secondary path, depending on the path selector, and forwards input to that path.
    /// </summary>
    public class ProjectFactoryRegistryTree : AssignerFunction
    {
        /// <summary>Primary path control.</summary>
        private readonly AutoEventAssignerControl primaryPathControl;

        /// <summary>Secondary path control.</summary>
        private readonly AutoEventAssignerControl secondaryPathControl;

        /// <summary>Path selector control.</summary>
        private readonly AutoEventAssignerControl pathSelectorControl;

        /// <summary>Last value of the primary path.</summary>
        private RegularityRegularValueEventArgs primaryPath = new RegularityRegularValueEventArgs();

        /// <summary>Last value of the secondary path.</summary>
        private RegularityRegularValueEventArgs secondaryPath = new RegularityRegularValueEventArgs();

        /// <summary>Flag indicating whether the path selector chooses the secondary path.</summary>
        private bool useSecondaryPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectFactoryRegistryTree"/> class.
        /// </summary>
        /// <param name="name">Assigner function name.</param>
        /// <param name="primaryPathId">Primary path assigner function network number.</param>
        /// <param name="secondaryPathId">Secondary path assigner function network number.</param>
        /// <param name="pathSelectorId">Path selector assigner function network number.</param>
        public ProjectFactoryRegistryTree(string name, NetworkFunctionId primaryPathId, NetworkFunctionId secondaryPathId, NetworkFunctionId pathSelectorId) :
            base(name, AssignerRegularity.MasterUnassigned, 0, 0, DisplayAs.PanelStatus, new RegularityRegularValueEventArgs(AssignerRegularity.MasterInvalid, 0), InputValidity.One, OutputValidity.Zero, DisplayUnits.Decibels, LedColourType.Yellow)
        {
            this.primaryPathControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Local);
            this.primaryPathControl.DisplayChanged += this.PrimaryPathChanged;
            Assigner.TheAssigner.AssignById(this.primaryPathControl, primaryPathId, primaryPathId.Location);

            this.secondaryPathControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Local);
            this.secondaryPathControl.DisplayChanged += this.SecondaryPathChanged;
            Assigner.TheAssigner.AssignById(this.secondaryPathControl, secondaryPathId, secondaryPathId.Location);

            this.pathSelectorControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Local);
            this.pathSelectorControl.DisplayChanged += this.PathSelectorChanged;
            // The selector is assigned last, so its first change sends a path that both path
            // controls may already have set.
            Assigner.TheAssigner.AssignById(this.pathSelectorControl, pathSelectorId, pathSelectorId.Location);
        }

        /// <summary>
        /// Multiple Paths usage and state trace source.
        /// </summary>
        public static readonly SeverityTraceSource filterHandle = new SeverityTraceSource("MultiplePathSelectorFunction", System.Diagnostics.SourceLevels.Information, true, false);

        /// <summary>
        /// Handles path changes on the primary path.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void PrimaryPathChanged(object sender, ValueEventArgs e)
        {
            this.UpdatePath(e, ref this.primaryPath);
            ProjectFactoryRegistryTree.filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "primary path changed");
            this.SendCurrentPath();
        }

        /// <summary>
        /// Handles path changes on the secondary path.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void SecondaryPathChanged(object sender, ValueEventArgs e)
        {
            this.UpdatePath(e, ref this.secondaryPath);
            ProjectFactoryRegistryTree.filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "secondary path changed");
            this.SendCurrentPath();
        }

        /// <summary>
        /// Handles the path changed.
        /// </summary>
        /// <param name="value">The new value.</param>
        /// <param name="referenceValue">The old value, which will be updated.</param>
        private void UpdatePath(ValueEventArgs value, ref RegularityRegularValueEventArgs referenceValue)
        {
            RegularityRegularValueEventArgs path = value as RegularityRegularValueEventArgs;
            // referenceValue is never null here since both fields start with instances; non-path
            // values are ignored and keep the last path.
            if (path == null || referenceValue == null)
            {
                return;
            }
            else
            {
                referenceValue = path;
            }
        }

        /// <summary>
        /// Handles path selector changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void PathSelectorChanged(object sender, ValueEventArgs e)
        {
            ProjectFactoryRegistryTree.filterHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "path Selector changed");
            LedValueEventArgs status = e as LedValueEventArgs;
            // A non-LED or null value selects the primary path.
            this.useSecondaryPath = status != null && status.LedStatus != LedStatus.Off;
            // Input validity stays One on either path, since input is forwarded to the selected
            // path.
            this.SetInputValidity(InputValidity.One, true);

            this.SendCurrentPath();
        }

        /// <summary>
        /// Receives input values.
        /// </summary>
        /// <param name="e"><see cref="ValueEventArgs"/> that contains the event data.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Input goes only to the currently selected path; the other path is left unchanged.
            AutoEventAssignerControl target = this.useSecondaryPath ? this.secondaryPathControl : this.primaryPathControl;
            target.Send(e);
        }

        /// <summary>
        /// Recalculates state and sends to listeners.
        /// </summary>
        private void SendCurrentPath()
        {
            // Sends the stored value of the selected path even when the change came from the
            // unselected one, so the display is refreshed with an unchanged value.
            RegularityRegularValueEventArgs status = this.useSecondaryPath ? this.secondaryPath : this.primaryPath;
            this.SendToDisplays(status);
        }
    }
}
