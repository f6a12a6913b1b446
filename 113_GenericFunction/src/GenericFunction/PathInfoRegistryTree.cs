/*
 * Front-end of a function: it owns a DeploymentTokenRegistryTree back-end, routes raw input into
 * it, passes accepted updates on to linked functions, and sends display values to the hardware.
 * Link sources register and unregister under syncRoot. Input copies them under the lock and calls
 * out after releasing it. An override value set through RemoveTreeNodeAndTestStream takes
 * precedence over the back-end's values, and while it is set RemoveVectorAndTestStream ignores
 * back-end updates. Subclasses supply ClearDrive and may change ReplaceAddin and
 * UnregisterTeltanex.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class PathInfoRegistryTree : DisableableAssignerFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GenericAssignerFunction", true);
        /// <summary>
        /// Back-end whose values this front-end reads and sends out; set once at construction.
        /// </summary>
        private readonly DeploymentTokenRegistryTree function;
        /// <summary>
        /// When non-null, replaces the back-end's values for output; null means output follows the
        /// back-end.
        /// </summary>
        private ValueEventArgs overrideValue;
        /// <summary>
        /// Guards linkSources only.
        /// </summary>
        private readonly object syncRoot = new object();

        protected PathInfoRegistryTree(FunctionId functionId, DisplayAs displayAs, string[] legends, DeploymentTokenRegistryTree function, DisplayUnits displayUnits = DisplayUnits.DataDisplay) : 
            base(functionId, displayAs, null, InputValidity.RequiresGenerate, OutputValidity.RequiresGenerate, displayUnits, LedColourType.NoLed)
        {
            this.function = function;
            AddLegends(legends);
        }

        protected PathInfoRegistryTree(string name, AssignerRegularity regularity, int id, int subId, DisplayAs displayAs, string[] legends, DeploymentTokenRegistryTree function, DisplayUnits displayUnits = DisplayUnits.DataDisplay) :
            this(new FunctionId(name, regularity, id, subId), displayAs, legends, function, displayUnits)
        {
        }

        /// <summary>
        /// The function this is front-end to.
        /// </summary>
        public DeploymentTokenRegistryTree OpenToolbarAndTestStream => function;

        public const int sessionHeader = 4;

        /// <summary>
        /// Created on first registration and reset to null when the last source leaves, so null
        /// means no links. The set collapses duplicate registrations.
        /// </summary>
        private HashSet<ImageSetRegistryTree> linkSources;

        public void LoadStreamAndTestStream(ImageSetRegistryTree source)
        {
            lock (syncRoot)
            {
                if (linkSources == null)
                    linkSources = new HashSet<ImageSetRegistryTree>();
                linkSources.Add(source);
            }
        }

        public void AttachSolutionAndTestStream(ImageSetRegistryTree source)
        {
            lock (syncRoot)
            {
                if (linkSources != null)
                {
                    linkSources.Remove(source);
                    if (linkSources.Count == 0)
                    {
                        linkSources = null;
                    }
                }
            }
        }

        /// <summary>
        /// Touch input is only relayed to link sources with a press flag and never reaches the
        /// back-end. Other input goes through ReduceVector, and only when that accepts it does it
        /// fan out to the functions the link sources name for this function and surface.
        /// </summary>
        protected override void Input(ValueEventArgs rawVal)
        {
            int? surfaceId = (int)rawVal.SurfaceId;

            // pass touches
            var touchVal = rawVal as TouchValueEventArgs;
            if (touchVal != null)
            {
                ImageSetRegistryTree[] tfs = null;
                lock (syncRoot)
                {
                    if (linkSources != null)
                    {
                        // Copied under the lock so the callbacks run without holding syncRoot, and
                        // sources added or removed during them do not alter the array being
                        // iterated.
                        tfs = linkSources.ToArray();
                    }
                }
                if (tfs != null)
                {
                    foreach (var tf in tfs)
                    {
                        tf.DisconnectDialog(this, touchVal.TouchValue == TouchEventType.Press, surfaceId);
                    }
                }
                return;
            }

            // assign
            var origDisplay = function.CurrentDisplayValue;

            var updated = function.ReduceVector(rawVal);

            // and process (non-Grouping) Links
            if (updated)
            {
                PathInfoRegistryTree[] pafl = null;
                lock (syncRoot)
                {
                    if (linkSources != null)
                    {
                        // Distinct means a function named by several sources is updated once.
                        pafl =
                            linkSources.SelectMany(tf => tf.NavigateSolution(this, surfaceId))
                                .Distinct()
                                .ToArray();
                    }
                }
                if (pafl != null && pafl.Length > 0)
                {
                    var display = function.CurrentDisplayValue;
                    var assign = function.CurrentUngroupedValue;
                    foreach (var iter in pafl)
                    {
                        // Each linked function converts this function's values through its own
                        // UnregisterTeltanex (by default the new display value), then runs the
                        // result through its own back-end, which may reject it as locked.
                        var temp = iter.UnregisterTeltanex(origDisplay, display, assign);
                        iter.OpenToolbarAndTestStream.ReduceVector(temp);
                    }
                }
            }
        }

        /// <summary>
        /// Post-process an arg into what should be sent to the hardware - default does nothing.
        /// </summary>
        /// <param name="value">The arg to convert.</param>
        /// <param name="ungroupedValue">assign.</param>
        /// <param name="groupedValue">grouped.</param>
        /// <returns>The processed arg.</returns>
        public virtual ValueEventArgs ReplaceAddin(ValueEventArgs value, ValueEventArgs ungroupedValue, ValueEventArgs groupedValue)
        {
            
            var ts = trace;
            ts.TraceEvent(TraceEventType.Verbose, 0, "Using default convert to output for {0}", this);
            return value;
        }

        /// <summary>
        /// Pre-process args for a linked function - default returns the display args.
        /// </summary>
        /// <param name="originalDisplayValue">Display args before the update.</param>
        /// <param name="displayValue">Display args into children.</param>
        /// <param name="ungroupedValue">Assign args into children.</param>
        /// <returns></returns>
        protected virtual ValueEventArgs UnregisterTeltanex(ValueEventArgs originalDisplayValue, ValueEventArgs displayValue, ValueEventArgs ungroupedValue)
        {
            return displayValue;
        }

        public void RemoveTreeNodeAndTestStream(ValueEventArgs value)
        {
            // Only a changed value triggers a resend; passing null clears the override and resends
            // the back-end's current values.
            if (overrideValue != value)
            {
                overrideValue = value;
                SortCommandAndTestStream();
            }
        }

        protected void SortCommandAndTestStream()
        {
            var pd = overrideValue;
            if (pd == null)
            {
                SplitAction(function.CurrentDisplayValue, function.CurrentUngroupedValue, function.CurrentValue);
            }
            else
            {
                // The override is mapped once through the back-end's SearchPane and used for the
                // display, ungrouped and grouped slots alike.
                var notifierVal = function.SearchPane(pd);
                SplitAction(notifierVal, notifierVal, notifierVal);
            }
        }

        public void RemoveVectorAndTestStream(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs groupedValue)
        {
            // Back-end updates are dropped while an override is active, so the override stays on
            // the hardware until it is cleared.
            if (overrideValue == null)
            {
                SplitAction(displayValue, ungroupedValue, groupedValue);
            }
        }

        protected virtual void SplitAction(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs groupedValue)
        {
            // the arg the hw always sees
            var hardwareVal = ReplaceAddin(displayValue, ungroupedValue, groupedValue);
            // now send it to the hw
            SendToDisplays(hardwareVal);
        }

        /// <summary>
        /// Converts raw input into the ungrouped value for the back-end and reports through locked
        /// whether it must be rejected; the back-end's SortResource turns locked into a false
        /// result.
        /// </summary>
        public abstract ValueEventArgs ClearDrive(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs rawValue, out bool locked);
    }
}
