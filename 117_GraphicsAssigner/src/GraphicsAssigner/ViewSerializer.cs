/*
 * Builds a read-only text label of the form "path > bus > feed" from three controls that share the
 * same regularity, regular and index. Path and bus names are taken from DisplayChanged only while
 * that control's last prepare reported kAlwaysValid. Any other validity blanks that name to "-".
 * Each feed value replaces the feed part, and the feed control's output validity becomes the
 * label's. The properties give the ids of the label and the three controls.
 */
using System;
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;



namespace GraphicsAssigner
{
    public class ViewSerializer
    {
        /// <summary>
        /// Cached parts of the label. A null part is shown as "-".
        /// </summary>
        BusEffectiveFeedValueEventArgs effectiveFeed;
        /// <summary>
        /// Null until the first prepare event. The display handlers read it, so a display event
        /// before any prepare throws NullReferenceException.
        /// </summary>
        PrepareEventArgs pathPrepare;
        PrepareEventArgs busPrepare;
        string pathName;
        string busName;

        readonly ReadonlyStringAssignerFunction label;
        readonly EventAssignerControl pathControl;
        readonly EventAssignerControl busControl;
        readonly EventAssignerControl feedControl;

        public ViewSerializer(string name, AssignerRegularity regularity, int regular, int index,
            string pathControlName, string busControlName, string feedControlName)
        {
            this.label = new ReadonlyStringAssignerFunction(name, regularity,
                regular, index, string.Empty, null);

            pathControl = new EventAssignerControl(pathControlName, regularity, regular, index);
            pathControl.PrepareChanged += new EventHandler<PrepareEventArgs>(OnPathPrepareChanged);
            pathControl.DisplayChanged += new EventHandler<ValueEventArgs>(OnPathDisplayChanged);

            busControl = new EventAssignerControl(busControlName, regularity, regular, index);
            busControl.PrepareChanged += new EventHandler<PrepareEventArgs>(OnBusPrepareChanged);
            busControl.DisplayChanged += new EventHandler<ValueEventArgs>(OnBusDisplayChanged);

            feedControl = new AutoEventAssignerControl(feedControlName, regularity, regular, index);
            feedControl.DisplayChanged += new EventHandler<ValueEventArgs>(OnFeedDisplayChanged);
            feedControl.PrepareChanged += new EventHandler<PrepareEventArgs>(OnFeedPrepareChanged);
        }

        public FunctionId GenerateDockingPane { get { return this.label.Id; } }

        public ControlId DisableWindow { get { return this.pathControl.Id; } }

        public ControlId ExitActivator { get { return this.busControl.Id; } }

        public ControlId SortReference { get { return this.feedControl.Id; } }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BusCrosspointLabelControlAdaptor", true);

        private void UpdateLabel()
        {
            // Rebuilds the whole label from the cached parts on every change. Example: path
            // "Vocal" with no bus and no feed gives "Vocal > - > -" (the path name goes through
            // QuoteReference with 20).
            string feed = (this.effectiveFeed != null ? BusFeedPointNames.FullDisplayName(this.effectiveFeed.GetEffectiveFeedPoint()) : "-");
            this.label.SendValue(string.Format("{0} > {1} > {2}",
                (this.pathName != null ? Utils.TextFileEventArgsServerLayout.QuoteReference(this.pathName, 20) : "-"),
                (this.busName != null ? Utils.TextFileEventArgsServerLayout.QuoteReference(this.busName, 20) : "-"),
                feed
                ));
        }

        private void OnPathPrepareChanged(object sender, PrepareEventArgs e)
        {
            this.pathPrepare = e;
            // A valid prepare leaves the old name until the next display value arrives.
            if (e.OutputValid != OutputValidity.kAlwaysValid)
            {
                this.pathName = null;
                UpdateLabel();
            }
        }

        private void OnPathDisplayChanged(object sender, ValueEventArgs e)
        {
            if (this.pathPrepare.OutputValid == OutputValidity.kAlwaysValid)
            {
                // A value that is not a name is logged and the cached name is kept.
                if (e is NameDisplayValueEventArgs)
                {
                    this.pathName = (e as NameDisplayValueEventArgs).LongName;
                    UpdateLabel();
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Given path name of unsupported type {0}", e.GetType());
                }
            }
        }

        private void OnBusPrepareChanged(object sender, PrepareEventArgs e)
        {
            this.busPrepare = e;
            if (e.OutputValid != OutputValidity.kAlwaysValid)
            {
                this.busName = null;
                UpdateLabel();
            }
        }

        private void OnBusDisplayChanged(object sender, ValueEventArgs e)
        {
            if (this.busPrepare.OutputValid == OutputValidity.kAlwaysValid)
            {
                if (e is NameDisplayValueEventArgs)
                {
                    this.busName = (e as NameDisplayValueEventArgs).LongName;
                    UpdateLabel();
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Given Bus name of unsupported type {0}", e.GetType());
                }
            }
        }

        private void OnFeedPrepareChanged(object sender, PrepareEventArgs e)
        {
            this.label.SetOutputValidity(e.OutputValid, true);
        }

        private void OnFeedDisplayChanged(object sender, ValueEventArgs e)
        {
            // A value of any other type sets the feed to null, so the feed part shows "-".
            this.effectiveFeed = e as BusEffectiveFeedValueEventArgs;
            UpdateLabel();
        }
    }
}
