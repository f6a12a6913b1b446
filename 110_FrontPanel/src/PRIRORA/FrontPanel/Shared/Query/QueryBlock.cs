/*
 * Finds which crosspoints are routed for one queried path and reports them through a callback.
 * Query looks up the crosspoint tables for the path's regularity and, for every crosspoint and
 * every out-regular in range, points a hidden helper control at that crosspoint's function. A pool
 * of helpers is reused by position, and helpers left over are set to No Function. Each helper
 * reports its LED state through OnRouteChanged, which files the route under its display order, and
 * reports each display through OnControlDisplayed. Once every helper has displayed, UpdateResult
 * sends a QueryResult. createLock guards the pool and the pending set, and each OrderedRoutes
 * locks its own list.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.FrontPanel.Shared.Query
{
    public class QueryBlock
    {
        /// <summary>
        /// Receives the result of a query, or null after UnQuery or when the block is not active.
        /// </summary>
        public delegate void OnQueryResultUpdate(QueryResult result);

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("QueryBlock");

        /// <summary>
        /// Replaced on every Query and cleared by CleanUp.
        /// </summary>
        OnQueryResultUpdate queryUpdated = null;

        RegularAndRegularity queriedRegularAndRegularity;

        /// <summary>
        /// Volatile, so that reads on any thread see the latest value written by Query or UnQuery.
        /// </summary>
        volatile bool active = false;
        /// <summary>
        /// Pool of helper controls, reused by index from one query to the next. Only Query adds to
        /// it, and only CleanUp empties it.
        /// </summary>
        readonly List<QueryHelperControl> createdCtrl = new List<QueryHelperControl>();
        /// <summary>
        /// Helpers assigned by the current query that have not yet displayed. No result is sent
        /// until this set is empty.
        /// </summary>
        HashSet<QueryHelperControl> queriedCtrl = new HashSet<QueryHelperControl>();
        readonly object createLock = new object();

        /// <summary>
        /// Routed output crosspoints, keyed by display order.
        /// </summary>
        readonly OrderedRoutes createdCrosspoints = new OrderedRoutes();
        /// <summary>
        /// Routed crosspoints whose function is the queried path itself, keyed by display order.
        /// </summary>
        readonly OrderedRoutes queriedCrosspoints = new OrderedRoutes();

        public void Query(RegularAndRegularity regularIn, OnQueryResultUpdate queryUpdated)
        {
            this.queryUpdated = queryUpdated;
            active = true;

            queriedRegularAndRegularity = regularIn;

            // Clears the previous query's routes before the new helpers start to report.
            createdCrosspoints.Clear();
            queriedCrosspoints.Clear();

            QueryCrossPoint[] crosspoints = QueryCrossPoints.Crosspoints(regularIn.Regularity);
            // A regularity with no crosspoints sets the earlier controls to No Function and
            // returns without sending any result.
            if (crosspoints == null)
            {
                Deassign();
                return;
            }

            // Position in the pool. For example, a first query with 2 crosspoints of range 1..4
            // creates 8 helpers. A later query that needs 5 helpers reuses the first 5 and sets
            // the other 3 to No Function.
            int controlIndex = 0;

            HashSet<QueryHelperControl> activeControls = new HashSet<QueryHelperControl>();

            foreach (QueryCrossPoint queryCrosspoint in crosspoints)
            {
                AssignerRegularity regularityOut = (AssignerRegularity)queryCrosspoint.RegularityOut;
                int maxRegular = AssignerRegularityHelper.Max(regularityOut);
                // Min and Max are both inclusive.
                for (int regularOut = AssignerRegularityHelper.Min(regularityOut); regularOut <= maxRegular; ++regularOut)
                {
                    NetworkFunctionId functionId = queryCrosspoint.Function(regularIn.Regular, regularOut);
                    // This local shadows the active field. It is true when the crosspoint's
                    // function is the queried path itself, and it becomes the helper's isInput
                    // flag, so that helper's route goes into queriedCrosspoints.
                    bool active = (functionId.Regularity == regularIn.Regularity && functionId.Regular == regularIn.Regular);
                    QueryHelperControl control;
                    bool createControl;

                    lock (createLock)
                    {
                        // The lock is held only for this check, so the helper is built outside it.
                        createControl = controlIndex >= createdCtrl.Count;
                    }

                    if (createControl)
                    {
                        control = new QueryHelperControl(regularityOut, regularOut, functionId, OnRouteChanged, OnControlDisplayed, active);

                        lock (createLock)
                        {
                            createdCtrl.Add(control);
                        }
                    }
                    else
                    {
                        lock (createLock)
                        {
                            control = createdCtrl[controlIndex];
                        }

                        // SetRoute also clears the helper's routed flag, so state from the
                        // previous query cannot hide the next change.
                        control.SetRoute(regularityOut, regularOut, functionId, active);
                    }

                    ++controlIndex;
                    activeControls.Add(control);
                }
            }

            lock (createLock)
            {
                // The pending set is replaced before leftovers are found, because IsNotQueried
                // reads it.
                queriedCtrl = activeControls;
            }

            QueryHelperControl[] controlsToDeset;
            lock (createLock)
            {
                controlsToDeset = createdCtrl.Where(IsNotQueried).ToArray();
            }
            foreach (QueryHelperControl controlToDeset in controlsToDeset)
            {
                controlToDeset.AssignNoFunction();
            }

            // Assigning comes last, once the pending set is in place, so each helper's displays
            // find it there.
            Assign();
        }

        /// <summary>
        /// Assigns each pending helper its crosspoint function. Any exception is logged, not
        /// rethrown, and the thread's debug name is set only for the duration of the call.
        /// </summary>
        public void Assign()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Query.Assign");

                QueryHelperControl[] controlsToAssign;
                lock (createLock)
                {
                    // Copied so that AssignFunction runs without holding createLock.
                    controlsToAssign = queriedCtrl.ToArray();
                }

                foreach (QueryHelperControl controlToAssign in controlsToAssign)
                {
                    controlToAssign.AssignFunction();
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Assign failed: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Sets every pooled helper to No Function. The pending set and the recorded routes are
        /// left as they are.
        /// </summary>
        public void Deassign()
        {
            QueryHelperControl[] controlsToDeset;
            lock (createLock)
            {
                controlsToDeset = createdCtrl.ToArray();
            }

            foreach (QueryHelperControl controlToDeset in controlsToDeset)
            {
                controlToDeset.AssignNoFunction();
            }
        }

        public void UnQuery()
        {
            // Cleared first, so route reports caused by the deassign below are ignored.
            active = false;

            createdCrosspoints.Clear();
            queriedCrosspoints.Clear();

            Deassign();

            // Tells the callback that there is no longer a result.
            NotifyResult(null);
        }

        /// <summary>
        /// Turns a helper's routed state into an entry keyed by the path's display order. A route
        /// is added when it is routed and its path is displayed, and removed otherwise. An order
        /// that is already present keeps its first route.
        /// </summary>
        private void OnRouteChanged(AssignerRegularity routeRegularity, int routeRegular, bool isInput, bool routed)
        {
            if (!active)
            {
                return;
            }

            int displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(routeRegularity, routeRegular);
            int queryCrosspointOrder = QueryCrossPoints.Order(routeRegularity, displayNumber);

            bool pathDisplayed = PathNumMapViewer.TheViewer.PathDisplayed(routeRegularity, routeRegular);
            // A path that is routed but not displayed is removed, just as an unrouted one is.
            if (routed && pathDisplayed)
            {
                RegularAndRegularity regularAndRegularity = new RegularAndRegularity(routeRegularity, routeRegular);
                if (isInput)
                {
                    queriedCrosspoints.Add(queryCrosspointOrder, regularAndRegularity);
                }
                else
                {
                    createdCrosspoints.Add(queryCrosspointOrder, regularAndRegularity);
                }
            }
            else
            {
                if (isInput)
                {
                    queriedCrosspoints.Remove(queryCrosspointOrder);
                }
                else
                {
                    createdCrosspoints.Remove(queryCrosspointOrder);
                }
            }

            UpdateResult();
        }

        /// <summary>
        /// Only the display that empties the pending set triggers a result. A helper that was
        /// already removed returns early, so repeat displays do nothing here.
        /// </summary>
        private void OnControlDisplayed(QueryHelperControl control)
        {
            lock (createLock)
            {
                if (!queriedCtrl.Remove(control))
                {
                    return;
                }

                if (queriedCtrl.Count != 0)
                {
                    return;
                }
            }

            UpdateResult();
        }

        /// <summary>
        /// Sends null when the block is inactive, sends nothing while helpers are still pending,
        /// and otherwise sends the current routes.
        /// </summary>
        private void UpdateResult()
        {
            if (!active)
            {
                NotifyResult(null);
                return;
            }

            lock (createLock)
            {
                if (queriedCtrl.Count != 0)
                {
                    return;
                }
            }

            // Snapshots give the callback copies that later route changes leave untouched.
            QueryResult result = new QueryResult(queriedRegularAndRegularity, createdCrosspoints.Snapshot(), queriedCrosspoints.Snapshot());
            NotifyResult(result);
        }

        private void NotifyResult(QueryResult result)
        {
            // Read once into a local, so CleanUp clearing the field between the check and the call
            // cannot leave a null to invoke.
            OnQueryResultUpdate copy = queryUpdated;
            if (copy != null)
            {
                copy(result);
            }
        }

        /// <summary>
        /// Drops the callback, empties the pool and prepares each helper for destruction. A Query
        /// after this builds new helpers.
        /// </summary>
        public void CleanUp()
        {
            queryUpdated = null;

            List<QueryHelperControl> ctrlsCopy;
            lock (createLock)
            {
                ctrlsCopy = new List<QueryHelperControl>(createdCtrl);
                createdCtrl.Clear();
            }

            foreach (QueryHelperControl ctrl in ctrlsCopy)
            {
                if (ctrl != null)
                {
                    ctrl.PrepareForDestroy();
                }
            }
        }

        /// <summary>
        /// Recomputes the order keys, for example after display numbers change, and sends a new
        /// result only if a key moved.
        /// </summary>
        public void RefreshRoutes()
        {
            if (!active)
            {
                return;
            }

            bool createdModified = createdCrosspoints.Reorder();
            bool queriedModified = queriedCrosspoints.Reorder();

            if (createdModified || queriedModified)
            {
                UpdateResult();
            }
        }

        private bool IsNotQueried(QueryHelperControl control)
        {
            return !queriedCtrl.Contains(control);
        }

        /// <summary>
        /// A per-console assigner control that follows one crosspoint's LED and tells the block
        /// when the routed state changes and when it is displayed.
        /// </summary>
        class QueryHelperControl : AssignerControl
        {
            static int instanceCounter = 0;

            AssignerRegularity routeRegularity;
            int routeRegular = 0;
            NetworkFunctionId functionId;
            readonly RouteChangedHandler routeChanged;
            readonly ControlDisplayedHandler controlDisplayed;

            bool isInput = false;
            bool inputValid = false;

            bool routed = false;

            public QueryHelperControl(AssignerRegularity regularity, int regular, NetworkFunctionId functionId, RouteChangedHandler routeChanged, ControlDisplayedHandler controlDisplayed, bool isInput)
                : base("QueryHelperCtrl", AssignerRegularity.PerConsole, System.Threading.Interlocked.Increment(ref instanceCounter), 0)
            {
                this.routeChanged = routeChanged;
                this.controlDisplayed = controlDisplayed;

                SetRoute(regularity, regular, functionId, isInput);
            }

            public void SetRoute(AssignerRegularity regularity, int regular, NetworkFunctionId functionId, bool isInput)
            {
                this.routeRegularity = regularity;
                this.routeRegular = regular;
                this.functionId = functionId;
                this.isInput = isInput;
                this.routed = false;
            }

            private bool Routed
            {
                // Calls routeChanged only on a real change, so repeated LED values send no
                // duplicate reports.
                set
                {
                    if (value == routed)
                    {
                        return;
                    }
                    routed = value;

                    if (this.routeChanged != null)
                    {
                        routeChanged.Invoke(routeRegularity, routeRegular, isInput, value);
                    }
                }
            }

            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
                if (ledValueEventArgs != null && inputValid)
                {
                    // Off means not routed, and any other LED status means routed. This is applied
                    // only while the input is valid.
                    Routed = !(Equals(ledValueEventArgs.LedStatus, LedStatus.Off));
                }

                // Runs for every displayed value, LED or not, so the block's pending count always
                // falls.
                ControlDisplayedHandler copy = this.controlDisplayed;
                if (copy != null)
                {
                    copy(this);
                }
            }

            public override void Prepare(PrepareEventArgs e)
            {
                this.inputValid = e.InputValid == InputValidity.InputValid;
                if (!inputValid)
                {
                    // Invalid input forces not routed, and that removes the route from the block's
                    // lists.
                    Routed = false;
                }
            }

            public void AssignFunction()
            {
                Assigner.TheAssigner.AssignById(this, functionId);
            }

            public void AssignNoFunction()
            {
                Assigner.TheAssigner.AssignByName(this, "No Function", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.Here);
            }
        }

        delegate void RouteChangedHandler(AssignerRegularity routeRegularity, int routeRegular, bool isInput, bool route);
        delegate void ControlDisplayedHandler(QueryHelperControl theControl);

        /// <summary>
        /// Routes sorted by order. Each method locks the list, so the block can call them from any
        /// thread.
        /// </summary>
        class OrderedRoutes
        {
            private readonly SortedList<int, RegularAndRegularity> routes = new SortedList<int, RegularAndRegularity>();

            /// <summary>
            /// The first route for an order wins, and later adds for that order are dropped.
            /// </summary>
            public void Add(int order, RegularAndRegularity route)
            {
                lock (this.routes)
                {
                    if (!this.routes.ContainsKey(order))
                    {
                        this.routes.Add(order, route);
                    }
                }
            }

            public void Remove(int order)
            {
                lock (this.routes)
                {
                    this.routes.Remove(order);
                }
            }

            public void Clear()
            {
                lock (routes)
                {
                    routes.Clear();
                }
            }

            /// <summary>
            /// Rebuilds every key from the current display numbers and returns true if any key
            /// changed.
            /// </summary>
            public bool Reorder()
            {
                bool modified = false;

                lock (routes)
                {
                    SortedList<int, RegularAndRegularity> oldDictionary = new SortedList<int, RegularAndRegularity>(routes);
                    routes.Clear();

                    foreach (KeyValuePair<int, RegularAndRegularity> keyValuePair in oldDictionary)
                    {
                        int displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(keyValuePair.Value.Regularity, keyValuePair.Value.Regular);
                        int order = QueryCrossPoints.Order(keyValuePair.Value.Regularity, displayNumber);
                        if (keyValuePair.Key != order)
                        {
                            modified = true;
                        }
                        // If two routes now map to the same order only the first is kept; two keys
                        // swapping places still count as a change.
                        Add(order, keyValuePair.Value);
                    }
                }

                return modified;
            }

            /// <summary>
            /// Returns a copy taken under the lock.
            /// </summary>
            public SortedList<int, RegularAndRegularity> Snapshot()
            {
                SortedList<int, RegularAndRegularity> members;

                lock (routes)
                {
                    members = new SortedList<int, RegularAndRegularity>(routes);
                }

                return members;
            }
        }
    }
}
