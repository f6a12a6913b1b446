using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    /// <summary>
    /// Shows one of two followed paths, picked by a selector input, and forwards input to the
    /// selected path.
    /// </summary>
    public class GroupLoader : AssignerFunction
    {
        #region variables and initialization
        /// <summary>
        /// Follows the primary path
        /// </summary>
        private readonly AutoEventAssignerControl primaryControl;

        /// <summary>
        /// Follows the secondary path
        /// </summary>
        private readonly AutoEventAssignerControl secondaryControl;

        /// <summary>
        /// Follows the selector between the paths
        /// </summary>
        private readonly AutoEventAssignerControl selectorControl;

        /// <summary>
        /// Primary path value event args
        /// </summary>
        private RegularityRegularValueEventArgs primaryPath;

        /// <summary>
        /// Secondary path value event args
        /// </summary>
        private RegularityRegularValueEventArgs secondaryPath;

        /// <summary>
        /// True when the secondary path is selected
        /// </summary>
        private bool useSecondary;

        /// <summary>
        /// Constructor
        /// </summary>
        public GroupLoader(string queryID, NetworkFunctionId activeFont, NetworkFunctionId sessionCache, NetworkFunctionId uriHandle)
            : base(queryID, AssignerRegularity.Master, 0, 0, DisplayAs.EvenOddButton, new RegularityRegularValueEventArgs(AssignerRegularity.Empty, 0), InputValidity.FromLedValues, OutputValidity.NonZero, DisplayUnits.None, LedColourType.Green, true)
        {
            // Fields start non-null because CopyPath ignores events when its destination is null.
            primaryPath = new RegularityRegularValueEventArgs();
            secondaryPath = new RegularityRegularValueEventArgs();

            primaryControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Automatic, 0, 0);
            primaryControl.DisplayChanged += OnPrimaryPathChanged;
            Assigner.TheAssigner.AssignById(primaryControl, activeFont, activeFont.Location);

            secondaryControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Automatic, 0, 0);
            secondaryControl.DisplayChanged += OnSecondaryPathChanged;
            Assigner.TheAssigner.AssignById(secondaryControl, sessionCache, sessionCache.Location);

            selectorControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Automatic, 0, 0);
            selectorControl.DisplayChanged += OnSelectorChanged;
            Assigner.TheAssigner.AssignById(selectorControl, uriHandle, uriHandle.Location);
        }
        #endregion

        #region Logging
        public static readonly SeverityTraceSource fontID = new SeverityTraceSource("MultiplePathSelectorFunction", SourceLevels.Information, true, false);
        #endregion

        #region callbacks
        /// <summary>
        /// Primary path callback
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">Value event args</param>
        private void OnPrimaryPathChanged(object sender, ValueEventArgs e)
        {
            CopyPath(e, ref primaryPath);
            fontID.TraceEvent(TraceEventType.Verbose, 0, "primary path changed");
            UpdateOutput();
        }

        /// <summary>
        /// Secondary path callback
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">Value event args</param>
        private void OnSecondaryPathChanged(object sender, ValueEventArgs e)
        {
            CopyPath(e, ref secondaryPath);
            fontID.TraceEvent(TraceEventType.Verbose, 0, "secondary path changed");
            UpdateOutput();
        }
        /// <summary>
        /// Local helper function to copy path events
        /// </summary>
        /// <param name="e">Value event args to copy</param>
        /// <param name="destination">Copy destination</param>
        private void CopyPath(ValueEventArgs e, ref RegularityRegularValueEventArgs destination)
        {
            RegularityRegularValueEventArgs ee = e as RegularityRegularValueEventArgs;
            // Non-path events are ignored, so the last good path for that input stays in place.
            if (ee == null || destination == null)
            {
                return;
            }

            // Keeps the incoming event object itself, so later changes to it would show up here.
            destination = ee;
        }

        /// <summary>
        /// Path selector callback
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">Value event args</param>
        private void OnSelectorChanged(object sender, ValueEventArgs e)
        {
            fontID.TraceEvent(TraceEventType.Verbose, 0, "path Selector changed");
            LedValueEventArgs le = e as LedValueEventArgs;
            useSecondary = le != null && !(le.LedStatus == LedStatus.Off);
            // Input validity follows the selected path: LED values when secondary is used, numeric
            // events otherwise.
            SetInputValidity(useSecondary ? InputValidity.FromLedValues : InputValidity.FromEventsNumberOnly, true);
            UpdateOutput();
        }
        #endregion

        #region overloads and overrides
        protected override void Input(ValueEventArgs e)
        {
            // Input goes to the selected path's function, not to this function's displays.
            AutoEventAssignerControl ctl = useSecondary ? secondaryControl : primaryControl;
            ctl.Send(e);
        }
        #endregion


        #region internal methods

        /// <summary>
        /// local helper function to send output based on the selected path
        /// </summary>
        private void UpdateOutput()
        {
            var e = useSecondary ? secondaryPath : primaryPath;
            SendToDisplays(e);
        }
        #endregion
    }
}
