namespace PRIRORA.ViewModel
{
    using System;
    using System.Text;

    using PRIRORA.AssignerLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;
    using PRIRORA.ViewModel.Auxes;

    /// <summary>
    /// A <see cref="ContainerViewModel"/> containing events for sending to busses on request.
    /// </summary>
    public class BusSendsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Severity trace source for logging to.
        /// </summary>
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("BusCrosspointLabelControlAdaptor");

        /// <summary>
        /// A <see cref="EventAssignerControl"/> to track the source name.
        /// </summary>
        private EventAssignerControl sourceNameControl;

        /// <summary>
        /// A <see cref="EventAssignerControl"/> to track the destination name.
        /// </summary>
        private EventAssignerControl destinationNameControl;

        /// <summary>
        /// A <see cref="EventAssignerControl"/> to track the source Feed name.
        /// </summary>
        private EventAssignerControl feedNameControl;

        /// <summary>
        /// The feed point value currently in the system.
        /// </summary>
        private BusEffectiveFeedValueEventArgs feedPointValue;

        /// <summary>
        /// The output validity of the source name track events.
        /// </summary>
        private PrepareEventArgs sourceNameValidity;

        /// <summary>
        /// The output validity of the destination name track events.
        /// </summary>
        private PrepareEventArgs destinationNameValidity;

        /// <summary>
        /// The output validity of the source Feed name track events.
        /// </summary>
        private PrepareEventArgs feedNameValidity;

        /// <summary>
        /// The source name parsed from the events on the tracked URI.
        /// </summary>
        private string sourceName;

        /// <summary>
        /// The destination name parsed from the events on the tracked URI.
        /// </summary>
        private string destinationName;

        /// <summary>
        /// The full name of the selection.
        /// </summary>
        private string selection;

        /// <summary>
        /// The assigner for the level of the user's selection.
        /// </summary>
        private SelectableRealAssignerControlData level;

        /// <summary>
        /// The assigner for the user's selection's left-right position.
        /// </summary>
        private SelectableRealAssignerControlData panLeftRight;

        /// <summary>
        /// The assigner for the user's selection's PanWidth.
        /// </summary>
        private SelectableRealAssignerControlData panWidth;

        /// <summary>
        /// The assigner for the user's selection's PanDivergence.
        /// </summary>
        private SelectableRealAssignerControlData panDivergence;

        /// <summary>
        /// The assigner for the user's selection's Front-Rear panning.
        /// </summary>
        private SelectableRealAssignerControlData panFrontRear;

        /// <summary>
        /// The assigner for the user's selection's PanDepth.
        /// </summary>
        private SelectableRealAssignerControlData panDepth;

        /// <summary>
        /// The assigner for the user's selection's PanLfeGain.
        /// </summary>
        private SelectableRealAssignerControlData panLfeGain;

        /// <summary>
        /// The assigner for the user's Selection's Dry Auxes details.
        /// </summary>
        private AuxDetailsColumnViewModel _auxDetailsColumn;

        /// <summary>
        /// The assigner for the user's selection's Auxes details.
        /// </summary>
        private AuxDetailsTableViewModel auxDetailsTable;

        /// <summary>
        /// The assigner for the user's selection's Stem Auxes details.
        /// </summary>
        private AuxDetailsTableViewModel _stemDetailsTable;

        /// <summary>
        /// The assigner for the user's Selection's Stem Auxes details.
        /// </summary>
        private AuxDetailsColumnViewModel _stemDetailsColumn;

        /// <summary>
        /// The assigner for whether the control is enabled or not.
        /// </summary>
        private LedSwitchAssignerControlViewModel _sendOnOff;

        /// <summary>
        /// Initializes a new instance of the BusSendsViewModel class.
        /// </summary>
        public BusSendsViewModel()
        {
            // The three name receivers are created and subscribed first. They are not passed to
            // AddChildren, so they are not part of the children loaded in scope below.
            this.InitializeReceivers();

            // Every child control is created here and assigned through its private setter. That
            // means each property is non-null for the life of the object, which LoadInScope relies
            // on when it builds the dictionary.
            this.AddChildren(
                this.Level = new SelectableRealAssignerControlData(),
                this.PanLeftRight = new SelectableRealAssignerControlData(),
                this.PanWidth = new SelectableRealAssignerControlData(),
                this.PanDivergence = new SelectableRealAssignerControlData(),
                this.PanFrontRear = new SelectableRealAssignerControlData(),
                this.PanDepth = new SelectableRealAssignerControlData(),
                this.PanLfeGain = new SelectableRealAssignerControlData(),
                this.AuxDetailsColumn = new AuxDetailsColumnViewModel("AuxDetailsDry."),
                this.StemDetailsColumn = new AuxDetailsColumnViewModel("StemDetailsDry."),
                this.AuxDetailsTable = new AuxDetailsTableViewModel("AuxDetails."),
                this.StemDetailsTable = new AuxDetailsTableViewModel("StemDetails."),
                this.SendOnOff = new LedSwitchAssignerControlViewModel());    // Add the on-off button.
        }

        /// <summary>
        /// Gets the name of the Object specified in the URI's.
        /// </summary>
        public string Selection
        {
            get { return this.selection; }

            private set
            {
                this.selection = value;
                // The change is raised on every set, even when the text is the same, because
                // RefreshSelection does not compare with the old value.
                this.OnPropertyChanged("Selection");
            }
        }

        /// <summary>
        /// Gets the control for the Level of the user's selection.
        /// </summary>
        public SelectableRealAssignerControlData Level
        {
            get { return this.level; }
            private set { this.level = value; }
        }

        /// <summary>
        /// Gets the control for the left-right position of the user's selection.
        /// </summary>
        public SelectableRealAssignerControlData PanLeftRight
        {
            get { return this.panLeftRight; }
            private set { this.panLeftRight = value; }
        }

        /// <summary>
        /// Gets the control for the user's selection's PanWidth.
        /// </summary>
        public SelectableRealAssignerControlData PanWidth
        {
            get { return this.panWidth; }
            private set { this.panWidth = value; }
        }

        /// <summary>
        /// Gets the control for the user's selection's PanDivergence.
        /// </summary>
        public SelectableRealAssignerControlData PanDivergence
        {
            get { return this.panDivergence; }
            private set { this.panDivergence = value; }
        }

        /// <summary>
        /// Gets the control for the user's selection's Front-Rear panning.
        /// </summary>
        public SelectableRealAssignerControlData PanFrontRear
        {
            get { return this.panFrontRear; }
            private set { this.panFrontRear = value; }
        }

        /// <summary>
        /// Gets the control for the user's selection's PanDepth.
        /// </summary>
        public SelectableRealAssignerControlData PanDepth
        {
            get { return this.panDepth; }
            private set { this.panDepth = value; }
        }

        /// <summary>
        /// Gets the control for the user's selection's PanLfeGain.
        /// </summary>
        public SelectableRealAssignerControlData PanLfeGain
        {
            get { return this.panLfeGain; }
            private set { this.panLfeGain = value; }
        }

        /// <summary>
        /// Gets the control for the user's Selection's Dry Auxes details.
        /// </summary>
        public AuxDetailsColumnViewModel AuxDetailsColumn
        {
            get { return this._auxDetailsColumn; }
            private set { this._auxDetailsColumn = value; }
        }

        /// <summary>
        /// Gets the control for the user's selection's Auxes details.
        /// </summary>
        public AuxDetailsTableViewModel AuxDetailsTable
        {
            get { return this.auxDetailsTable; }
            private set { this.auxDetailsTable = value; }
        }

        /// <summary>
        /// Gets the control for the user's selection's Stem Auxes details.
        /// </summary>
        public AuxDetailsTableViewModel StemDetailsTable
        {
            get { return this._stemDetailsTable; }
            private set { this._stemDetailsTable = value; }
        }

        /// <summary>
        /// Gets the control for the user's Selection's Stem Auxes details.
        /// </summary>
        public AuxDetailsColumnViewModel StemDetailsColumn
        {
            get { return this._stemDetailsColumn; }
            private set { this._stemDetailsColumn = value; }
        }

        /// <summary>
        /// Gets whether this control is enabled or not.
        /// </summary>
        public LedSwitchAssignerControlViewModel SendOnOff
        {
            get { return this._sendOnOff; }
            private set { this._sendOnOff = value; }
        }

        #region Implementation details

        /// <summary>
        /// Intialize the receivers of this control.
        /// </summary>
        private void InitializeReceivers()
        {
            // Setup non-auto assigner control for the source name.
            this.sourceNameControl = new EventAssignerControl("AuxDetailsSourcePathName", AssignerRegularity.OnlyOnChange);
            // PrepareChanged carries validity and DisplayChanged carries the value. The display
            // handlers read the validity saved by the prepare handler, so both subscriptions are
            // needed.
            this.sourceNameControl.PrepareChanged += this.OnSourceNamePrepareChanged;
            this.sourceNameControl.DisplayChanged += this.OnSourceNameDisplayChanged;

            // Setup non-auto assigner control for the destination name.
            this.destinationNameControl = new EventAssignerControl("AuxDetailsDestPathName", AssignerRegularity.OnlyOnChange);
            this.destinationNameControl.PrepareChanged += this.OnDestinationNamePrepareChanged;
            this.destinationNameControl.DisplayChanged += this.OnDestinationNameDisplayChanged;

            // Setup the auto relay receiver control for the network feed name.
            this.feedNameControl = new AutoEventAssignerControl("AuxDetailsFeedPoint", AssignerRegularity.OnlyOnChange);
            this.feedNameControl.PrepareChanged += this.OnFeedNamePrepareChanged;
            this.feedNameControl.DisplayChanged += this.OnFeedNameDisplayChanged;
        }

        /// <summary>
        /// Refresh the Selection string.
        /// </summary>
        private void RefreshSelection()
        {
            // The fields are read into locals once, so the whole string is built from one snapshot
            // of source, destination and feed point.
            string sourceName = this.sourceName;
            string destName = this.destinationName;
            BusEffectiveFeedValueEventArgs feedPoint = this.feedPointValue;

            string selection;
            // Both names are needed. If either one is missing, Selection is the empty string, even
            // when a feed point is held. A feed point alone never produces text.
            if ((sourceName == null) || (destName == null))
            {
                // Refresh the "Not Valid".
                selection = string.Empty;
            }
            else
            {
                var selectionBuilder = new StringBuilder();
                // Each name is cut to 20 characters before joining, so the fixed text is never
                // longer than 20 + 3 + 20 = 43 characters. For example, source "Vocal 1" and bus
                // "Main" give "Vocal 1 > Main".
                selectionBuilder.AppendFormat("{0} > {1}", sourceName.Truncate(20), destName.Truncate(20));
                // The feed point is optional. When it is absent, the string stays "source > bus".
                // When it is present, " > " and the feed point's full display name are added, e.g.
                // "Vocal 1 > Main > " followed by that name.
                if (feedPoint != null)
                {
                    selectionBuilder.AppendFormat(" > {0}", BusFeedPointNames.FullDisplayName(feedPoint.GetEffectiveFeedPoint()));
                }

                selection = selectionBuilder.ToString();
            }

            this.Selection = selection;
        }

        /// <summary>
        /// Handles the event when the system changes the validity of the source name.
        /// </summary>
        /// <param name="sender">The instance of the object that generated the event.</param>
        /// <param name="e">Event argument with validity information.</param>
        private void OnSourceNamePrepareChanged(object sender, PrepareEventArgs e)
        {
            // The last validity is kept because the matching display handler checks it. A display
            // value that arrives while the output is not Valid is ignored.
            this.sourceNameValidity = e;
            // A valid prepare event does nothing more here. The name is only set later by a
            // display event, so a stale name stays cleared until a new one arrives.
            if (e.OutputValid != OutputValidity.OutputValid)
            {
                this.sourceName = null;
                this.RefreshSelection();
            }
        }

        /// <summary>
        /// Handles the event when the name of the source changes.
        /// </summary>
        /// <param name="sender">The instance of the object that generated the event.</param>
        /// <param name="e">Event argument with validity information.</param>
        private void OnSourceNameDisplayChanged(object sender, ValueEventArgs e)
        {
            // Check that the source name is valid.
            if (this.sourceNameValidity.OutputValid != OutputValidity.OutputValid)
            {
                return;
            }

            // Only NameDisplayValueEventArgs carries the long name. Any other payload leaves the
            // stored name unchanged and is only logged below.
            var longName = e as NameDisplayValueEventArgs;
            if (longName != null)
            {
                // Set the stored full source name.
                this.sourceName = longName.LongName;

                // Rebuild the Selection string.
                this.RefreshSelection();
                return;
            }

            // Given name must be bad, so log it.
            Logger.TraceEvent(
                            System.Diagnostics.TraceEventType.Error,
                            0,
                            "Given path name of unsupported type {0}",
                            e.GetType());
        }

        /// <summary>
        /// Handles the event when the system changes the validity of the destination name.
        /// </summary>
        /// <param name="sender">The instance of the object that generated the event.</param>
        /// <param name="e">Event argument with validity information.</param>
        private void OnDestinationNamePrepareChanged(object sender, PrepareEventArgs e)
        {
            // This mirrors the source-name handling. It stores the validity for the display
            // handler, and on anything other than Valid it drops the bus name so Selection becomes
            // empty.
            this.destinationNameValidity = e;
            if (e.OutputValid != OutputValidity.OutputValid)
            {
                // Nullify the stored name.
                this.destinationName = null;

                // Rebuild the Selection string.
                this.RefreshSelection();
            }
        }

        /// <summary>
        /// Handles the event when the name of the destination bus changes.
        /// </summary>
        /// <param name="sender">The instance of the object that generated the event.</param>
        /// <param name="e">Event argument with validity information.</param>
        private void OnDestinationNameDisplayChanged(object sender, ValueEventArgs e)
        {
            // Check that the destination name was valid.
            if (this.destinationNameValidity.OutputValid != OutputValidity.OutputValid)
            {
                return;
            }

            // Any payload type other than NameDisplayValueEventArgs is logged and the previous bus
            // name is kept.
            var longName = e as NameDisplayValueEventArgs;
            if (longName != null)
            {
                // Set the stored full destination name.
                this.destinationName = longName.LongName;

                // Rebuild the Selection string.
                this.RefreshSelection();
                return;
            }

            Logger.TraceEvent(
                                System.Diagnostics.TraceEventType.Error,
                                0,
                                "Given Bus name of unsupported type {0}",
                                e.GetType());
        }

        /// <summary>
        /// Handles the event when the system changes the validity of the source Feed name.
        /// </summary>
        /// <param name="sender">The instance of the object that generated the event.</param>
        /// <param name="e">Event argument with validity information.</param>
        private void OnFeedNamePrepareChanged(object sender, PrepareEventArgs e)
        {
            // Losing feed validity clears only the feed point. Selection can still show "source >
            // bus" while both names are valid.
            this.feedNameValidity = e;
            if (e.OutputValid != OutputValidity.OutputValid)
            {
                this.feedPointValue = null;

                // Rebuild the Selection string.
                this.RefreshSelection();
            }
        }

        /// <summary>
        /// Handles the event when the feed point of the bus send changes.
        /// </summary>
        /// <param name="sender">The instance of the object that generated the event.</param>
        /// <param name="e">Event argument with validity information.</param>
        private void OnFeedNameDisplayChanged(object sender, ValueEventArgs e)
        {
            // Any payload that is not a BusEffectiveFeedValueEventArgs becomes null here. That
            // drops the feed point from the Selection string instead of keeping a stale one, and
            // nothing is logged, unlike the two name handlers.
            if (this.feedNameValidity.OutputValid == OutputValidity.OutputValid)
            {
                this.feedPointValue = e as BusEffectiveFeedValueEventArgs;

                // Rebuild the Selection string.
                this.RefreshSelection();
            }
        }

        /// <summary>
        /// Loads this container in the given scope.
        /// </summary>
        /// <param name="assignerScope">The <see cref="AssignerScope"/> this container is being loaded into.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Scoped children such as the aux detail column and table view models load into the
            // unextended scope. The controls below load under the "BusSend." prefix instead.
            this.LoadAllScopedChildren(assignerScope);

            // Each key is joined to the "BusSend." prefix, e.g. Level binds under "BusSend.Level".
            // The dictionary keys must be distinct instances, so every control must already be
            // constructed before this call.
            assignerScope.Extend("BusSend.").BuildAssignerControls(
                new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                    {
                    { this.Level, "Level" },
                    { this.PanLeftRight, "PanLeftRight" },
                    { this.PanWidth, "PanWidth" },
                    { this.PanDivergence, "PanDivergence" },
                    { this.PanFrontRear, "PanFrontRear" },
                    { this.PanDepth, "PanDepth" },
                    { this.PanLfeGain, "PanLfeGain" },
                    { this.SendOnOff, "SendOnOff" }
                    });
        }

        #endregion
    }
}
