/*
 * Builds one label string of the form "path > page > feed" from three assigner controls and sends
 * it through a read-only string function. Each control's events update one cached piece. Path and
 * page names are only taken while that control's last prepare reported FreeAssignable, and are
 * cleared as soon as it reports anything else. The feed value is taken from every display change.
 * Each change that alters a piece calls UpdateLabel, which rebuilds the whole string from the
 * cached pieces, and the feed control's validity is copied onto the label function.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;

namespace GraphicsAssigner
{
    /// <summary>
    /// A class to combine information about current path, bus page and bus feed
    /// into one label string.
    /// </summary>
    public class MenuTree
    {
        /// <summary>
        /// Null until the feed control sends a BusEffectiveFeedValueEventArgs, and reset to null by
        /// any other value type, which shows the feed as "-".
        /// </summary>
        private PRIRORA.NetworkTypes.BusEffectiveFeedValueEventArgs feedValue; //the feedpoint of this event
        /// <summary>
        /// Last prepare event from the path control; it decides whether the path control's display
        /// changes are accepted.
        /// </summary>
        private PrepareEventArgs pathPrepare;
        private PrepareEventArgs pagePrepare;
        /// <summary>
        /// Null means no usable name; UpdateLabel shows "-" in its place.
        /// </summary>
        private string pathName;
        private string pageName;
        private readonly ReadonlyStringAssignerFunction labelFunction; //our output function, combines names and emits combined string
        private readonly EventAssignerControl pathControl; //for the path
        private readonly EventAssignerControl pageControl; //for the page
        private readonly EventAssignerControl feedControl; //for the busfeed

        public MenuTree(
            string queryID,
            AssignerRegularity activeFont, int sessionCache, int uriHandle,
            string pathCache, string uriCache, string previousHandler)
        {
            //the label itself
            this.labelFunction = new ReadonlyStringAssignerFunction(
                queryID, activeFont,
                sessionCache, uriHandle,
                string.Empty);

            //path selector
            this.pathControl = new EventAssignerControl(pathCache, activeFont, sessionCache, uriHandle);
            this.pathControl.PrepareChanged += new EventHandler<PrepareEventArgs>(this.OnPathPrepareChanged);
            this.pathControl.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnPathDisplayChanged);

            //page selector
            this.pageControl = new EventAssignerControl(uriCache, activeFont, sessionCache, uriHandle);
            this.pageControl.PrepareChanged += new EventHandler<PrepareEventArgs>(this.OnPagePrepareChanged);
            this.pageControl.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnPageDisplayChanged);

            //bus feed
            this.feedControl = new AutoEventAssignerControl(previousHandler, activeFont, sessionCache, uriHandle);
            this.feedControl.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnFeedDisplayChanged);
            this.feedControl.PrepareChanged += new EventHandler<PrepareEventArgs>(this.OnFeedPrepareChanged);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BusCrosspointLabelControlAdaptor", true);

        /// <summary>
        /// Exposes the label function's id; the next three properties expose the path, page and
        /// feed control ids in that order.
        /// </summary>
        public FunctionId ShowDevice
        {
            get { return this.labelFunction.Id; }
        }

        public ControlId SaveStub
        {
            get { return this.pathControl.Id; }
        }

        public ControlId ReplaceToolbar
        {
            get { return this.pageControl.Id; }
        }

        public ControlId SortVector
        {
            get { return this.feedControl.Id; }
        }

        private void UpdateLabel()
        {
            string feedName;
            if (this.feedValue != null)
            {
                feedName = BusFeedPointNames.FullDisplayName(this.feedValue.GetEffectiveFeedPoint());
            }
            else
            {
                feedName = "-";
            }

            // Each name is passed through SearchComponent with 20 before formatting, and missing
            // pieces become "-". Example: a path name set, no page yet and no feed value gives the
            // path text followed by " > - > -".
            labelFunction.SendValue(string.Format(
                "{0} > {1} > {2}",
                (this.pathName != null) ? SymbolProviderAspectToken.SearchComponent(this.pathName, 20) : "-",
                (this.pageName != null) ? SymbolProviderAspectToken.SearchComponent(this.pageName, 20) : "-",
                feedName));
        }

        // Event handlers
        void OnPathPrepareChanged(object sender, PrepareEventArgs e)
        {
            this.pathPrepare = e;
            // Any output validity other than FreeAssignable drops the old name at once, so the
            // label does not keep showing a stale path.
            if (e.OutputValid != OutputValidity.FreeAssignable)
            {
                this.pathName = null;
                this.UpdateLabel();
            }
        }

        void OnPathDisplayChanged(object sender, ValueEventArgs e)
        {
            // Names arriving while the control is not FreeAssignable are dropped, not kept for
            // later.
            if (this.pathPrepare.OutputValid == OutputValidity.FreeAssignable)
            {
                if (e is NameValueEventArgs)
                {
                    this.pathName = (e as NameValueEventArgs).LongName;
                    this.UpdateLabel();
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, @"Given path name of unsupported type {0}", e.GetType());
                }
            }
        }

        void OnPagePrepareChanged(object sender, PrepareEventArgs e)
        {
            this.pagePrepare = e;
            // Same rule as for the path: losing FreeAssignable clears the page name and refreshes
            // the label.
            if (e.OutputValid != OutputValidity.FreeAssignable)
            {
                this.pageName = null;
                this.UpdateLabel();
            }
        }

        void OnPageDisplayChanged(object sender, ValueEventArgs e)
        {
            if (this.pagePrepare.OutputValid == OutputValidity.FreeAssignable)
            {
                if (e is NameValueEventArgs)
                {
                    this.pageName = (e as NameValueEventArgs).LongName;
                    this.UpdateLabel();
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, @"Given Bus name of unsupported type {0}", e.GetType());
                }
            }
        }

        void OnFeedPrepareChanged(object sender, PrepareEventArgs e)
        {
            // The feed's validity, not the path's or page's, decides the label function's output
            // validity.
            this.labelFunction.SetOutputValidity(e.OutputValid, true);
        }

        // Output from BusFeedControl
        void OnFeedDisplayChanged(object sender, ValueEventArgs e)
        {
            // The as-cast turns an unsupported value into null, which UpdateLabel renders as "-".
            this.feedValue = e as BusEffectiveFeedValueEventArgs;
            this.UpdateLabel();
        }
    }
}
