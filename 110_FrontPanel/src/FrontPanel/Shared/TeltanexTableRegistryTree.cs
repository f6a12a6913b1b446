/*
 * Works out which output and input paths are routed to a queried path and reports them through a
 * callback. NavigateSolution expands the queried regularity into one pooled QueryHelperControl per
 * function output regular and marks them as pending. SplitStore then assigns each pending control
 * to its function. Each control reports LED changes through OnRouteChanged, which files the path
 * into a sorted output or input list keyed by display order, and reports each display through
 * OnControlDisplayed. A result is raised only once no control is pending. SortForm ends a query
 * with a null result, HideMethod re-sorts after display numbers change and CheckMenuItem tears the
 * pool down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    public class TeltanexTableRegistryTree
    {
        /// <summary>
        /// Receives the queried path with its sorted outputs and inputs, or null when the query has
        /// been ended or is inactive.
        /// </summary>
        public delegate void EditorStreamRegistryTree(MemoryDictionaryRegistryTree result);

        private delegate void RouteChangedHandler(AssignerRegularity routeRegularity, int routeRegular, bool isInput, bool route);
        private delegate void ControlDisplayedHandler(QueryHelperControl theControl);

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("QueryBlock", true);

        private EditorStreamRegistryTree resultCallback;
        private RegularAndRegularity queriedPath;
        /// <summary>
        /// Volatile, so the reads in the route and display callbacks and in HideMethod see the
        /// latest write without taking a lock.
        /// </summary>
        private volatile bool isActive;

        /// <summary>
        /// Pool of controls reused across queries by position; only NavigateSolution adds to it,
        /// and CheckMenuItem is the only place it is emptied.
        /// </summary>
        private readonly List<QueryHelperControl> helperControls = new List<QueryHelperControl>();
        /// <summary>
        /// Controls assigned for the current query that have not yet reported a Display; the result
        /// is held back until this set is empty.
        /// </summary>
        private readonly HashSet<QueryHelperControl> pendingControls = new HashSet<QueryHelperControl>();

        private readonly DisplayNumberList outputPaths = new DisplayNumberList();
        private readonly DisplayNumberList inputPaths = new DisplayNumberList();

        public void NavigateSolution(RegularAndRegularity path, EditorStreamRegistryTree callback)
        {
            // Callback, flag and path are all set before any control is assigned, so route
            // callbacks raised by the assignments are accepted.
            resultCallback = callback;
            isActive = true;
            queriedPath = path;

            outputPaths.Clear();
            inputPaths.Clear();

            DialogStackRegistryTree[] functions = ContextSerializerRegistryTree.ExtractPlugin(path.Regularity);
            // With no functions, every pooled control is unassigned and no result is raised, while
            // isActive stays true.
            if (functions == null)
            {
                DisconnectDialog();
                return;
            }

            int index = 0;

            pendingControls.Clear();

            foreach (DialogStackRegistryTree function in functions)
            {
                AssignerRegularity outRegularity = function.RegularityOut;

                // Min and Max are both inclusive, so a regularity spanning 1 to 4 yields four
                // controls for this function.
                for (int regular = outRegularity.Min(); regular <= outRegularity.Max(); regular++)
                {
                    NetworkFunctionId functionId = function.Function(path.Regular, regular);

                    // A control whose function id equals the queried path is flagged as input, so
                    // its route goes into inputPaths instead of outputPaths.
                    bool isInput = (functionId.Regularity == path.Regularity) && (functionId.Regular == path.Regular);

                    QueryHelperControl control;
                    // Reuse is by position. For example, with six pooled controls and four needed,
                    // indices 0 to 3 are set up again, while 4 and 5 stay out of pendingControls
                    // and are unassigned below.
                    if (index >= helperControls.Count)
                    {
                        control = new QueryHelperControl(outRegularity, regular, functionId, OnRouteChanged, OnControlDisplayed, isInput);
                        helperControls.Add(control);
                    }
                    else
                    {
                        control = helperControls[index];

                        control.Setup(outRegularity, regular, functionId, isInput);
                    }
                    index++;

                    pendingControls.Add(control);
                }
            }

            foreach (QueryHelperControl unused in helperControls.Where(IsUnused))
            {
                unused.Unassign();
            }

            // If the functions yield no regulars, nothing is pending and no Display arrives, so no
            // result is raised from here.
            SplitStore();
        }

        public void SplitStore()
        {
            try
            {
                // All assignments run between SplitStore("Query.Assign") and DisconnectDialog on
                // StoreEventArgsStubLoader; the call in finally runs even when an assignment
                // throws.
                StoreEventArgsStubLoader.SplitStore("Query.Assign");
                // The loop iterates a copy, so removals from pendingControls by OnControlDisplayed
                // during assignment do not invalidate the enumeration.
                QueryHelperControl[] controls = pendingControls.ToArray();

                foreach (QueryHelperControl control in controls)
                {
                    control.Assign();
                }
            }
            catch (Exception ex)
            {
                // A failure is only traced; controls already assigned stay assigned, and the
                // remaining ones are skipped.
                trace.TraceEvent(TraceEventType.Error, 0, "Assign failed: {0}", ex);
            }
            finally
            {
                StoreEventArgsStubLoader.DisconnectDialog();
            }
        }

        public void DisconnectDialog()
        {
            // Unassigns every pooled control, including ones outside the current query;
            // pendingControls is left as it is.
            foreach (QueryHelperControl control in helperControls)
            {
                control.Unassign();
            }
        }

        public void SortForm()
        {
            // Cleared first, so any route callback arriving during the unassigns below is ignored.
            isActive = false;

            outputPaths.Clear();
            inputPaths.Clear();

            DisconnectDialog();

            RaiseResult(null);
        }

        private void OnRouteChanged(AssignerRegularity regularity, int regular, bool isInput, bool route)
        {
            if (!isActive)
            {
                return;
            }

            // The sort key comes from the path's display number, so both lists are ordered by
            // display position rather than by regular.
            int displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
            int sortKey = ContextSerializerRegistryTree.UpdateAssembly(regularity, displayNumber);
            bool displayed = PathNumMapViewer.TheViewer.PathDisplayed(regularity, regular);

            // A path is listed only while it is both routed and displayed; any other combination
            // removes its key, so a routed path that stops being displayed is dropped.
            if (route && (displayed != false))
            {
                RegularAndRegularity path = new RegularAndRegularity(regularity, regular);

                if (isInput)
                {
                    // Add ignores a key that is already present, so the first path to get a key
                    // keeps it.
                    inputPaths.Add(sortKey, path);
                }
                else
                {
                    outputPaths.Add(sortKey, path);
                }
            }
            else if (isInput)
            {
                inputPaths.Remove(sortKey);
            }
            else
            {
                outputPaths.Remove(sortKey);
            }

            // Called on every change, but UpdateResult holds the result back while controls are
            // still pending.
            UpdateResult();
        }

        private void OnControlDisplayed(QueryHelperControl control)
        {
            // Ignores repeat displays and controls outside the current query; only the display
            // that empties the set triggers a result.
            if(!pendingControls.Remove(control))
            {
                return;
            }

            if(pendingControls.Count != 0)
            {
                return;
            }

            UpdateResult();
        }

        private void UpdateResult()
        {
            // An inactive query reports null rather than a stale list.
            if(!isActive)
            {
                RaiseResult(null);
                return;
            }

            if(pendingControls.Count != 0)
            {
                return;
            }

            // Snapshots keep the raised result unchanged when later route callbacks edit the
            // lists.
            MemoryDictionaryRegistryTree result = new MemoryDictionaryRegistryTree(queriedPath, outputPaths.Snapshot(), inputPaths.Snapshot());
            RaiseResult(result);
        }

        private void RaiseResult(MemoryDictionaryRegistryTree result)
        {
            // With no callback set, the result is dropped.
            resultCallback?.Invoke(result);
        }

        public void CheckMenuItem()
        {
            // Dropped first, so nothing is reported while the controls are torn down.
            resultCallback = null;

            for(int i = 0; i < helperControls.Count; i++)
            {
                if(helperControls[i] != null)
                {
                    helperControls[i].PrepareForDestroy();
                    helperControls[i] = null;
                }
            }

            helperControls.Clear();
        }

        public void HideMethod()
        {
            // Only an active query is re-sorted.
            if (!isActive)
            {
                return;
            }

            // Both lists are renumbered before the check, so the second is never skipped by
            // short-circuit evaluation.
            bool outputsChanged = outputPaths.Renumber();
            bool inputsChanged = inputPaths.Renumber();

            if(outputsChanged || inputsChanged)
            {
                UpdateResult();
            }
        }

        private bool IsUnused(QueryHelperControl control)
        {
            return !pendingControls.Contains(control);
        }

        /// <summary>
        /// Sorted map from sort key to path; every operation locks on the underlying SortedList.
        /// </summary>
        private class DisplayNumberList
        {
            private readonly SortedList<int, RegularAndRegularity> entries = new SortedList<int, RegularAndRegularity>();

            public void Add(int key, RegularAndRegularity path)
            {
                lock (entries)
                {
                    if (!entries.ContainsKey(key))
                    {
                        entries.Add(key, path);
                    }
                }
            }

            public void Remove(int key)
            {
                lock (entries)
                {
                    entries.Remove(key);
                }
            }

            public void Clear()
            {
                lock(entries)
                {
                    entries.Clear();
                }
            }

            /// <summary>
            /// Rebuilds the keys from the current display numbers. If two paths now share the same
            /// sort key only the first one is kept, and the whole rebuild runs under the lock.
            /// </summary>
            public bool Renumber()
            {
                lock(entries)
                {
                    SortedList<int, RegularAndRegularity> previous = new SortedList<int, RegularAndRegularity>(entries);

                    entries.Clear();

                    bool changed = false;

                    foreach (KeyValuePair<int, RegularAndRegularity> entry in previous)
                    {
                        int displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(entry.Value.Regularity, entry.Value.Regular);

                        int sortKey = ContextSerializerRegistryTree.UpdateAssembly(entry.Value.Regularity, displayNumber);

                        // Any moved key counts as a change. Old keys are unique, so a collision
                        // always involves at least one moved key, and a dropped entry is therefore
                        // reported too.
                        if (entry.Key != sortKey)
                        {
                            changed = true;
                        }

                        // Add takes the same lock again, which Monitor allows on the thread that
                        // already holds it.
                        Add(sortKey, entry.Value);
                    }

                    return changed;
                }
            }

            public SortedList<int, RegularAndRegularity> Snapshot()
            {
                SortedList<int, RegularAndRegularity> copy;

                lock (entries)
                {
                    // A new SortedList, so later Add and Remove calls on this list do not affect
                    // the copy.
                    copy = new SortedList<int, RegularAndRegularity>(entries);
                }
                return copy;
            }
        }

        private class QueryHelperControl : AssignerControl
        {
            /// <summary>
            /// Shared counter; Interlocked.Increment gives each control its own regular number
            /// under HelperControl.
            /// </summary>
            private static int lastId;

            private AssignerRegularity regularity;
            private int regular;
            private NetworkFunctionId functionId;

            private bool isInput;
            /// <summary>
            /// Last input validity seen in Prepare; Display ignores LED changes while it is false.
            /// </summary>
            private bool inputValid;
            /// <summary>
            /// Last route reported to the owner; Setup resets it to false without reporting.
            /// </summary>
            private bool routed;

            private readonly RouteChangedHandler routeChanged;
            private readonly ControlDisplayedHandler displayed;

            public QueryHelperControl(AssignerRegularity regularity, int regular, NetworkFunctionId functionId, RouteChangedHandler routeChanged,
                ControlDisplayedHandler displayed, bool isInput)
                : base("QueryHelperCtrl", AssignerRegularity.HelperControl, Interlocked.Increment(ref lastId), 0)
            {
                this.routeChanged = routeChanged;
                this.displayed = displayed;

                Setup(regularity, regular, functionId, isInput);
            }

            public void Setup(AssignerRegularity regularity, int regular, NetworkFunctionId functionId, bool isInput)
            {
                this.regularity = regularity;
                this.regular = regular;
                this.functionId = functionId;

                this.isInput = isInput;
                this.routed = false;
            }

            private bool Routed
            {
                set
                {
                    // Only real changes reach the owner, so repeated identical LED updates add or
                    // remove nothing.
                    if(value == routed)
                    {
                        return;
                    }

                    routed = value;

                    // isInput tells the owner which of its two lists to update.
                    routeChanged?.Invoke(regularity, regular, isInput, value);
                }
            }

            public override void Display(ValueEventArgs e)
            {
                // With valid input, an LED at any status other than Off counts as routed.
                if((e is LedValueEventArgs led) && inputValid)
                {
                    Routed = (led.LedStatus != LedStatus.Off);
                }

                // Reported for every Display, even when the LED was ignored, so the owner can
                // clear this control from pending.
                ControlDisplayedHandler handler = displayed;
                handler?.Invoke(this);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                inputValid = e.InputValid == InputValidity.Valid;

                // Invalid input forces the route off, which removes the path from the owner's list
                // if it was routed.
                if (!inputValid)
                {
                    Routed = false;
                }
            }

            public void Assign()
            {
                // Connects the control to the function id found for it in NavigateSolution, at
                // that function's location.
                Assigner.TheAssigner.AssignById(this, functionId, functionId.Location);
            }

            public void Unassign()
            {
                // Points the control at the name "No Function" with NoShow and a Global location
                // instead of a real function.
                Assigner.TheAssigner.AssignByName(this, "No Function", AssignerRegularity.NoShow, 0, 0, AssignerFunctionLocation.Global);
            }
        }
    }
}
