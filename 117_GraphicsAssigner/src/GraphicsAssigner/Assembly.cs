namespace GraphicsAssigner
{
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using Utils;

    /// <summary>
    /// Assigner adaptor that converts to a crosspoint name for a given bus regularity 
    /// and feed point bus regulars.
    /// </summary>
    public class Assembly
    {
        /// <summary>
        /// The trace source for this function.
        /// </summary>
        private static readonly SeverityTraceSource source = new SeverityTraceSource("BusCrosspointLabelControlAdaptor");

        /// <summary>
        /// The feed point obtained from the feed point control.
        /// </summary>
        private BusEffectiveFeedValueEventArgs feedPoint;

        /// <summary>
        /// The latest prepare event of the bus name control.
        /// </summary>
        private PrepareEventArgs busNamePrepare;

        /// <summary>
        /// The latest prepare event of the long bus name control.
        /// </summary>
        private PrepareEventArgs longBusNamePrepare;

        /// <summary>
        /// The latest value of the Name given to the name control.
        /// </summary>
        private string busName;

        /// <summary>
        /// The latest state of the LongName given to the long name control.
        /// </summary>
        private string longBusName;

        /// <summary>
        /// The Function that holds the complete label text.
        /// </summary>
        private readonly ReadonlyStringAssignerFunction labelFunction;

        /// <summary>
        /// The control that holds the latest value of the bus name.
        /// </summary>
        private readonly EventAssignerControl busNameControl;

        /// <summary>
        /// The control that holds the latest value of the long bus name.
        /// </summary>
        private readonly EventAssignerControl longBusNameControl;

        /// <summary>
        /// The control that holds the latest value of a bus feed point assigner.
        /// </summary>
        private readonly EventAssignerControl feedPointControl;

        /// <summary>
        /// Initialises a new instance of the <see cref="Assembly"/> class.
        /// </summary>
        /// <param name="strName">The label name.</param>
        /// <param name="regularity">The regularity label.</param>
        /// <param name="card">The card address of the switcher.</param>
        /// <param name="port">The card port of the switcher.</param>
        /// <param name="busAssignerControlName">The name of the source bus name.</param>
        /// <param name="longBusControlName">The name of the long bus name.</param>
        /// <param name="fpControlName">The name of the feed point control to get the bus name.</param>
        public Assembly(
            string strName, AssignerRegularity regularity, int card, int port, string busAssignerControlName, string longBusControlName, string fpControlName)
        {
            this.labelFunction = new ReadonlyStringAssignerFunction(strName, regularity, card, port, string.Empty);
            this.busNameControl = new EventAssignerControl(busAssignerControlName, regularity, card, port);
            this.busNameControl.PrepareChanged += this.OnBusNamePrepareChanged;
            this.busNameControl.DisplayChanged += this.OnBusNameChanged;
            this.longBusNameControl = new EventAssignerControl(longBusControlName, regularity, card, port);
            this.longBusNameControl.PrepareChanged += this.OnLongBusNamePrepareChanged;
            this.longBusNameControl.DisplayChanged += this.OnLongBusNameChanged;
            this.feedPointControl = new AutoEventAssignerControl(fpControlName, regularity, card, port);
            this.feedPointControl.DisplayChanged += this.OnFeedPointChanged;
            this.feedPointControl.PrepareChanged += this.OnFeedPointPrepareChanged;
        }

        /// <summary>
        /// Gets the ID of the function that holds the label text.
        /// </summary>
        /// <value>The label function ID.</value>
        public FunctionId CloseConfig
        {
            get
            {
                return this.labelFunction.Id;
            }
        }

        /// <summary>
        /// Gets the bus name control ID.
        /// </summary>
        /// <value>The bus name control ID.</value>
        public ControlId DisableNode
        {
            get
            {
                return this.busNameControl.Id;
            }
        }

        /// <summary>
        /// Gets the long name control ID.
        /// </summary>
        /// <value>The long name control ID.</value>
        public ControlId ChangeMethod
        {
            get
            {
                return this.longBusNameControl.Id;
            }
        }

        /// <summary>
        /// Gets the feed point control ID.
        /// </summary>
        /// <value>The feed point control ID.</value>
        public ControlId FindDockingPane
        {
            get
            {
                return this.feedPointControl.Id;
            }
        }

        /// <summary>
        /// Updates the labels and names.
        /// </summary>
        private void UpdateLabel()
        {
            string feedPointName;
            if (this.feedPoint != null)
            {
                // With no feed point value, or a value of another type, the label shows "-".
                feedPointName = BusFeedPointNames.FullDisplayName(this.feedPoint.GetEffectiveFeedPoint());
            }
            else
            {
                feedPointName = "-";
            }

            // Example output: "CAM1 > Camera One > PGM". Each name is passed with 20, and "-"
            // stands in for any missing part.
            this.labelFunction.SendValue(
                string.Format(
                    "{0} > {1} > {2}",
                    this.busName != null ? XmlFileEventArgsPaneSite.AttachContext(this.busName, 20) : "-",
                    this.longBusName != null ? XmlFileEventArgsPaneSite.AttachContext(this.longBusName, 20) : "-",
                    feedPointName));
        }

        /// <summary>
        /// Saves the out new active prepare event.
        /// </summary>
        /// <param name="sender">The source event control</param>
        /// <param name="e">The <see cref="PrepareEventArgs"/> instance containing the event data.</param>
        private void OnBusNamePrepareChanged(object sender, PrepareEventArgs e)
        {
            this.busNamePrepare = e;
            // When output goes invalid the stale name is dropped at once. A later valid display
            // value restores it.
            if (e.OutputValid != OutputValidity.OutputOk)
            {
                this.busName = null;
                this.UpdateLabel();
            }
        }

        /// <summary>
        /// Updates the bus name and labels when the bus name control is updated.
        /// </summary>
        /// <param name="sender">The source event control</param>
        /// <param name="value">The <see cref="ValueEventArgs"/> instance containing the event data.</param>
        private void OnBusNameChanged(object sender, ValueEventArgs value)
        {
            // This throws if a display change arrives before any prepare event, because
            // busNamePrepare is still null.
            if (this.busNamePrepare.OutputValid != OutputValidity.OutputOk)
            {
                return;
            }

            var text = value as NameValueEventArgs;
            if (text != null)
            {
                this.busName = text.LongName;
                this.UpdateLabel();
                return;
            }

            // A value of the wrong type leaves the previous name and label unchanged.
            source.TraceEvent(TraceEventType.Error, 0, "Given path name of unsupported type {0}", value.GetType());
        }

        /// <summary>
        /// Saves the out new active prepare event.
        /// </summary>
        /// <param name="sender">The source event control</param>
        /// <param name="e">The <see cref="PrepareEventArgs"/> instance containing the event data.</param>
        private void OnLongBusNamePrepareChanged(object sender, PrepareEventArgs e)
        {
            this.longBusNamePrepare = e;
            if (e.OutputValid != OutputValidity.OutputOk)
            {
                this.longBusName = null;
                this.UpdateLabel();
            }
        }

        /// <summary>
        /// Updates the long bus name and labels when the long bus name control is updated.
        /// </summary>
        /// <param name="sender">The source event control</param>
        /// <param name="value">The <see cref="ValueEventArgs"/> instance containing the event data.</param>
        private void OnLongBusNameChanged(object sender, ValueEventArgs value)
        {
            // This has the same precondition as the bus name: a prepare event must have arrived
            // first.
            if (this.longBusNamePrepare.OutputValid != OutputValidity.OutputOk)
            {
                return;
            }

            var busName = value as NameValueEventArgs;
            if (busName != null)
            {
                this.longBusName = busName.LongName;
                this.UpdateLabel();
                return;
            }

            source.TraceEvent(TraceEventType.Error, 0, "Given Bus name of unsupported type {0}", value.GetType());
        }

        /// <summary>
        /// Passes the feed point output validity on to the label function.
        /// </summary>
        /// <param name="sender">The source event control</param>
        /// <param name="e">The <see cref="PrepareEventArgs"/> instance containing the event data.</param>
        private void OnFeedPointPrepareChanged(object sender, PrepareEventArgs e)
        {
            // Only the feed point's validity controls the label function's validity. The name
            // controls' validity does not.
            this.labelFunction.SetOutputValidity(e.OutputValid, true);
        }

        /// <summary>
        /// Updates the bus labels when the feed point control is updated.
        /// </summary>
        /// <param name="sender">The source event control</param>
        /// <param name="value">The <see cref="ValueEventArgs"/> instance containing the event data.</param>
        private void OnFeedPointChanged(object sender, ValueEventArgs value)
        {
            // Any type other than BusEffectiveFeedValueEventArgs clears the feed point, so the
            // label shows "-".
            this.feedPoint = value as BusEffectiveFeedValueEventArgs;

            this.UpdateLabel();
        }
    }
}
