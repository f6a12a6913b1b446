/*
 * Three display-only assigner functions. DeploymentType shows one or two fixed strings given at
 * construction. AddinType and ReferenceSet each assign a helper control to a named function and
 * react to its PrepareChanged event, taking its base colour. AddinType sends the helper's legends
 * as a list, and ReferenceSet inserts the helper's longest legend into a format string. The
 * string-based constructors build a FunctionId and delegate to the FunctionId overloads.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsAssigner
{
    public class DeploymentType : AssignerFunction
    {
        /// <summary>
        /// Packs the four identity values into a FunctionId and delegates to the overload below.
        /// </summary>
        public DeploymentType(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed,
            string firstName, string filterInitialized = null, LedColourType timerInstance = 0)
            : this(new FunctionId(nextPropStore, syncObjectCache, activeManager, wrapperDisposed), firstName, filterInitialized, timerInstance)
        { }

        /// <summary>
        /// The initial display is a one-entry list when the second string is null and a two-entry
        /// list otherwise.
        /// </summary>
        public DeploymentType(FunctionId nextPropStore, string syncObjectCache, string activeManager = null, LedColourType wrapperDisposed = 0)
            : base(nextPropStore, DisplayAs.FXDisplay,
                  activeManager == null
                      ? new StringListValueEventArgs(new List<string> { syncObjectCache })
                      : new StringListValueEventArgs(new List<string> { syncObjectCache, activeManager }),
                  InputValidity.AnyMessage, OutputValidity.AnyMessage, DisplayUnits.Text, wrapperDisposed)
        {
            AddLegend("DispLgnd");
        }

        protected override void Input(ValueEventArgs e)
        { }
    }

    public class AddinType : AssignerFunction
    {
        private AutoEventAssignerControl helperControl;

        /// <summary>
        /// Packs the identity values into a FunctionId and passes the function name and location
        /// through.
        /// </summary>
        public AddinType(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager,
            int wrapperDisposed, string firstName, AssignerFunctionLocation filterInitialized)
            : this(new FunctionId(nextPropStore, syncObjectCache, activeManager, wrapperDisposed), firstName, filterInitialized)
        { }

        /// <summary>
        /// The display starts as an empty list until the helper first raises PrepareChanged.
        /// </summary>
        public AddinType(FunctionId nextPropStore, string syncObjectCache, AssignerFunctionLocation activeManager)
            : base(nextPropStore, DisplayAs.FXDisplay, new StringListValueEventArgs(),
                  InputValidity.AnyMessage, OutputValidity.AnyMessage, DisplayUnits.Text, 0)
        {
            helperControl = new AutoEventAssignerControl(nextPropStore.Name + "_HelperCtrl", AssignerRegularity.ArrayAssigner, 0, 0);
            helperControl.PrepareChanged += OnPrepareChanged;

            AddLegend("Lgnd");
            // The helper is subscribed before it is assigned, so a PrepareChanged raised during
            // assignment is still handled. The helper uses this function's own regularity, regular
            // and index.
            Assigner.TheAssigner.AssignByName(helperControl, syncObjectCache,
                nextPropStore.Regularity, nextPropStore.Regular, nextPropStore.Index, activeManager);
        }

        private void OnPrepareChanged(object sender, PrepareEventArgs args)
        {
            base.SetBaseColour(args.BaseColour);

            // Null legends produce an empty list rather than an exception from ToList.
            SendToDisplays(args.Legends != null
                ? new StringListValueEventArgs(args.Legends.ToList())
                : new StringListValueEventArgs());
        }

        protected override void Input(ValueEventArgs e)
        { }
    }

    public class ReferenceSet : AssignerFunction
    {
        private readonly AutoEventAssignerControl helperControl;
        private readonly string format;

        /// <summary>
        /// A single shared empty text is the initial display for every ReferenceSet.
        /// </summary>
        private static readonly TextValueEventArgs emptyText = new TextValueEventArgs(string.Empty);

        public ReferenceSet(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager,
            int wrapperDisposed, string firstName, AssignerFunctionLocation filterInitialized, string timerInstance)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed,
                 DisplayAs.Text, emptyText, InputValidity.AnyMessage, OutputValidity.AnyMessage, DisplayUnits.Text, 0)
        {
            // The last constructor argument is the format string. The second string names the
            // helper's function.
            format = timerInstance;
            helperControl = new AutoEventAssignerControl(nextPropStore + "_HelperCtrl", AssignerRegularity.ArrayAssigner, 0, 0);
            helperControl.PrepareChanged += OnPrepareChanged;
            AddLegend("FmLg");
            Assigner.TheAssigner.AssignByName(helperControl, firstName, syncObjectCache, activeManager, wrapperDisposed, filterInitialized);
        }

        private void OnPrepareChanged(object sender, PrepareEventArgs args)
        {
            base.SetBaseColour(args.BaseColour);
            // The format receives the value returned by LongestLegend. For example, "[{0}]" with
            // "ABC" gives "[ABC]".
            string value = string.Format(format, args.LongestLegend());

            SendToDisplays(new TextValueEventArgs(value));
        }

        protected override void Input(ValueEventArgs e)
        { }
    }
}
