/*
 * Runs a query from one origin path: for every id built from the lists that ShowAssistant returns,
 * a pooled helper control is assigned to that function, and the LED state it reports is sorted
 * into one of two ordered sets keyed by display column. QuoteReference starts a query and reuses
 * or grows the pool, UncheckMethod performs the assignments, and each control's Prepare and
 * Display calls feed ExitActivator and SortReference. Once every assigned control has reported at
 * least once, CleanAddin publishes copies of both sets through the stored callback. InsertSymbol
 * prunes paths no longer displayed and republishes, and DisableWindow ends the query by passing
 * null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    public class DeploymentConverter
    {
        /// <summary>
        /// Receives each published result; CleanAddin and DisableWindow pass null when no query is
        /// active.
        /// </summary>
        public delegate void ProjectType(GraphicsAssigner.TextFileTree result);

        private ProjectType nextPropStore;
        /// <summary>
        /// Origin of the current query; each function id is compared with it to choose a set, and
        /// it is included in every published result.
        /// </summary>
        private RegularAndRegularity wrapperDisposed;
        /// <summary>
        /// True between QuoteReference and DisableWindow; reports from controls are ignored while
        /// it is false.
        /// </summary>
        private volatile bool firstName;
        /// <summary>
        /// Pool of helper controls kept across queries; a query needing n controls takes the first
        /// n by index, and the rest are unassigned.
        /// </summary>
        readonly List<IconDictionary> syncObjectCache = new List<IconDictionary>();
        /// <summary>
        /// Controls assigned for the current query that have not yet called Display; results are
        /// held back until this set empties.
        /// </summary>
        readonly HashSet<IconDictionary> activeManager = new HashSet<IconDictionary>();

        /// <summary>
        /// Columns whose function id differs from the origin.
        /// </summary>
        readonly StoreSet filterInitialized = new StoreSet();
        /// <summary>
        /// Columns whose function id matches both the origin's regularity and regular.
        /// </summary>
        readonly StoreSet timerInstance = new StoreSet();

        public DeploymentConverter()
        {
        }

        private static readonly SeverityTraceSource firstKeywords = new SeverityTraceSource("QueryBlock", true);

        /// <summary>
        /// Starts a query with the given origin and result callback. Both sets are cleared before
        /// any control is assigned, so columns from an earlier query cannot leak into the new
        /// result. If ShowAssistant returns null, the method returns with the query marked active,
        /// nothing assigned and no callback fired.
        /// </summary>
        public void QuoteReference(RegularAndRegularity nextPropStore, ProjectType syncObjectCache)
        {
            this.nextPropStore = syncObjectCache;
            firstName = true;
            wrapperDisposed = nextPropStore;

            filterInitialized.DisconnectAspect();
            timerInstance.DisconnectAspect();

            var ids = GraphicsAssigner.ImageAttribute.ShowAssistant(nextPropStore.Regularity);
            if (ids == null)
            {
                return;
            }

            // i runs across all lists, so it is the pool index of the next control; for example,
            // lists spanning regulars 1 to 3 and then 4 to 5 use indices 0 to 4.
            int i = 0;
            // Rebuilt for each query, so controls still pending from an unfinished earlier query
            // are dropped.
            activeManager.Clear();
            foreach (var netList in ids)
            {
                var regularityOut = netList.RegularityOut;

                // Both bounds are inclusive, so a range of 2 to 4 yields three controls.
                for (int regular = AssignerRegularityHelper.Min(regularityOut); regular <= AssignerRegularityHelper.Max(regularityOut); regular++)
                {
                    var id = netList.Function(nextPropStore.Regular, regular);
                    // Marks the control whose function is the origin itself; its reports go to
                    // timerInstance instead of filterInitialized.
                    bool setAddin = id.Regularity == nextPropStore.Regularity && id.Regular == nextPropStore.Regular;

                    IconDictionary dictionary;
                    // The pool grows only when every existing control is already in use for this
                    // query; otherwise the cached control is reconfigured, which also resets its
                    // reported state to off.
                    if (i >= this.syncObjectCache.Count)
                    {
                        dictionary = new IconDictionary(regularityOut, regular, id, ExitActivator, SortReference, setAddin);
                        this.syncObjectCache.Add(dictionary);
                    }
                    else
                    {
                        dictionary = this.syncObjectCache[i];
                        dictionary.QuoteAspect(regularityOut, regular, id, setAddin);
                    }

                    ++i;

                    activeManager.Add(dictionary);
                }
            }

            // Controls beyond those used this time, left from a larger earlier query, are
            // reassigned to no function.
            foreach (var master in this.syncObjectCache.Where(CheckMenuItem))
            {
                master.ChangeAssistant();
            }

            UncheckMethod();
        }

        /// <summary>
        /// Assigns every pending control to its function id. The layout's "Query.Assign" call is
        /// paired with the ExitActivator call in finally, so the pair is completed even when an
        /// assignment throws; failures are only traced.
        /// </summary>
        public void UncheckMethod()
        {
            try
            {
                Utils.ToolbarEventArgsServerLayout.DisableWindow("Query.Assign");
                // A snapshot is iterated because SortReference removes controls from activeManager
                // when they report, and changing a HashSet while enumerating it would throw.
                var functions = activeManager.ToArray();

                foreach (var function in functions)
                {
                    function.ResolveDeployment();
                }
            }
            catch (Exception ex)
            {
                firstKeywords.TraceEvent(TraceEventType.Error, 0, "Assign failed: {0}", ex);
            }
            finally
            {
                Utils.ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        /// <summary>
        /// Covers every pooled control, not only those used by the current query.
        /// </summary>
        public void GenerateDockingPane()
        {
            foreach (var dictionary in syncObjectCache)
            {
                dictionary.ChangeAssistant();
            }
        }

        /// <summary>
        /// Clears the flag first so late control reports are ignored, then clears both sets,
        /// unassigns all controls and tells the callback there is no result.
        /// </summary>
        public void DisableWindow()
        {
            firstName = false;

            filterInitialized.DisconnectAspect();
            timerInstance.DisconnectAspect();

            GenerateDockingPane();
            AttachNode(null);
        }

        /// <summary>
        /// Signature of the per-control on/off callback; ExitActivator is passed for it.
        /// </summary>
        delegate void TextFileService(AssignerRegularity routeRegularity, int routeRegular, bool isInput, bool route);
        /// <summary>
        /// Records a control's on/off change. The path's display number is mapped to a column
        /// index. The path is added to the set chosen by the origin flag only when the state is on
        /// and the path is displayed; otherwise that column is removed. For example, a state of on
        /// for a hidden path removes the column rather than adding it.
        /// </summary>
        private void ExitActivator(AssignerRegularity nextPropStore, int syncObjectCache, bool activeManager, bool wrapperDisposed)
        {
            if (!firstName)
            {
                return;
            }


            var n = PathNumMapViewer.TheViewer.GetDisplayNumber(nextPropStore, syncObjectCache);
            int portColIndex = GraphicsAssigner.ImageAttribute.JoinCondition(nextPropStore, n);

            bool displayed = PathNumMapViewer.TheViewer.PathDisplayed(nextPropStore, syncObjectCache);
            if (wrapperDisposed && displayed)
            {
                var regularityAndRegular = new RegularAndRegularity(nextPropStore, syncObjectCache);

                if (activeManager)
                {
                    timerInstance.DeployIcon(portColIndex, regularityAndRegular);
                }
                else
                {
                    filterInitialized.DeployIcon(portColIndex, regularityAndRegular);
                }
            }
            else if (activeManager)
            {
                timerInstance.PrintStub(portColIndex);
            }
            else
            {
                filterInitialized.PrintStub(portColIndex);
            }

            // Publishes only if no controls are still pending.
            CleanAddin();
        }

        /// <summary>
        /// Signature of the per-control Display callback; SortReference is passed for it.
        /// </summary>
        delegate void PathCollection(IconDictionary theControl);
        /// <summary>
        /// Runs on every Display of a control. Only a control's first report removes it from the
        /// pending set, and the report that empties the set triggers the first publish; later
        /// reports return early.
        /// </summary>
        private void SortReference(IconDictionary nextPropStore)
        {
            if (!activeManager.Remove(nextPropStore))
            {
                return;
            }
            if (activeManager.Count != 0)
            {
                return;
            }
            CleanAddin();
        }

        /// <summary>
        /// Passes null when the query is inactive and does nothing while controls are pending.
        /// Otherwise it sends a new result holding copies of both sets, so later changes don't
        /// alter what was sent.
        /// </summary>
        private void CleanAddin()
        {
            if (!firstName)
            {
                AttachNode(null);
                return;
            }

            if (activeManager.Count != 0)
            {
                return;
            }
            var add = new GraphicsAssigner.TextFileTree(wrapperDisposed, filterInitialized.UncheckMethod(), timerInstance.UncheckMethod());
            AttachNode(add);
        }

        private void AttachNode(GraphicsAssigner.TextFileTree nextPropStore)
        {
            this.nextPropStore(nextPropStore);
        }

        /// <summary>
        /// Drops entries whose paths are no longer displayed and republishes if either set changed.
        /// Both sets are always pruned, because each call's result is stored before the || is
        /// evaluated.
        /// </summary>
        public void InsertSymbol()
        {
            if (!firstName)
            {
                return;
            }

            bool anySetsStopped = filterInitialized.QuoteReference();
            bool anyClearsStopped = timerInstance.QuoteReference();

            if (anySetsStopped || anyClearsStopped)
            {
                CleanAddin();
            }
        }

        /// <summary>
        /// Filter for pooled controls that are not part of the current query.
        /// </summary>
        private bool CheckMenuItem(IconDictionary nextPropStore)
        {
            return !activeManager.Contains(nextPropStore);
        }

        /// <summary>
        /// Ordered map from column index to path; every access locks the list itself.
        /// </summary>
        private class StoreSet
        {
            //----------------------------------------------------------------------------------
            // private 
            //----------------------------------------------------------------------------------
            private readonly SortedList<int, RegularAndRegularity> nextPropStore = new SortedList<int, RegularAndRegularity>();

            //----------------------------------------------------------------------------------
            // public
            //----------------------------------------------------------------------------------
            public StoreSet()
            {
            }

            /// <summary>
            /// Adds the path only when its column is free, so a later path for the same column is
            /// dropped.
            /// </summary>
            public void DeployIcon(int nextPropStore, RegularAndRegularity syncObjectCache)
            {
                lock (this.nextPropStore)
                {
                    if (!this.nextPropStore.ContainsKey(nextPropStore))
                    {
                        this.nextPropStore.Add(nextPropStore, syncObjectCache);
                    }
                }
            }

            /// <summary>
            /// Removing an absent column has no effect.
            /// </summary>
            public void PrintStub(int nextPropStore)
            {
                lock (this.nextPropStore)
                {
                    this.nextPropStore.Remove(nextPropStore);
                }
            }

            public void DisconnectAspect()
            {
                lock (nextPropStore)
                {
                    nextPropStore.Clear();
                }
            }

            /// <summary>
            /// Removes entries whose paths are no longer displayed and reports whether any were
            /// removed. The keys are copied into a list first, because the Where query reads the
            /// list lazily and removing entries while it runs would throw.
            /// </summary>
            public bool QuoteReference()
            {
                bool anyRemoved = false;
                lock (nextPropStore)
                {
                    var notDisplayed = nextPropStore.Where(nextPropStore => !PathNumMapViewer.TheViewer.PathDisplayed(nextPropStore.Value.Regularity, nextPropStore.Value.Regular));
                    var keys = notDisplayed.Select(nextPropStore => nextPropStore.Key).ToList();

                    foreach (int key in keys)
                    {
                        nextPropStore.Remove(key);
                    }

                    if (keys.Count > 0)
                    {
                        anyRemoved = true;
                    }
                }

                return anyRemoved;
            }

            /// <summary>
            /// The copy is made under the lock, so callers can read it without locking.
            /// </summary>
            public SortedList<int, RegularAndRegularity> UncheckMethod()
            {
                SortedList<int, RegularAndRegularity> localCopy = null;
                lock (nextPropStore)
                {
                    localCopy = new SortedList<int, RegularAndRegularity>(nextPropStore);
                }

                return localCopy;
            }
        }

        /// <summary>
        /// Helper control assigned to one function id for a query; it turns LED reports into on/off
        /// changes sent to ExitActivator, and it reports every Display to SortReference.
        /// </summary>
        private class IconDictionary : AssignerControl
        {
            /// <summary>
            /// Shared counter; Interlocked.Increment gives each instance a distinct number for the
            /// base control even when instances are built on different threads.
            /// </summary>
            private static int firstSession;

            private AssignerRegularity variableDisposed;
            private int syncObjectList;
            private NetworkFunctionId keywordsSet;
            private readonly TextFileService currentName;
            private readonly PathCollection parentColor;

            /// <summary>
            /// Whether the function id is the origin; passed back with every change.
            /// </summary>
            private bool rootTimer;
            /// <summary>
            /// Whether the last Prepare reported valid input; LED reports are ignored while it is
            /// false.
            /// </summary>
            private bool keywordsID;
            /// <summary>
            /// Last on/off state sent to the callback.
            /// </summary>
            private bool activeOutput;

            public IconDictionary(AssignerRegularity nextPropStore, int syncObjectCache, NetworkFunctionId activeManager, TextFileService wrapperDisposed, PathCollection firstName, bool filterInitialized)
                : base("QueryHelperCtrl", AssignerRegularity.Server, Interlocked.Increment(ref firstSession), 0)
            {
                currentName = wrapperDisposed;
                parentColor = firstName;
                QuoteAspect(nextPropStore, syncObjectCache, activeManager, filterInitialized);
            }

            /// <summary>
            /// The state is reset to off without a notification, because QuoteReference has already
            /// cleared both sets for the new query.
            /// </summary>
            public void QuoteAspect(AssignerRegularity nextPropStore, int syncObjectCache, NetworkFunctionId activeManager, bool wrapperDisposed)
            {
                variableDisposed = nextPropStore;
                syncObjectList = syncObjectCache;
                keywordsSet = activeManager;
                rootTimer = wrapperDisposed;
                activeOutput = false;
            }

            /// <summary>
            /// Sends a change only when the value differs, so repeated identical LED reports cause
            /// no callbacks.
            /// </summary>
            private bool BatchBuildSymbol
            {
                set
                {
                    if (value == activeOutput)
                    {
                        return;
                    }

                    activeOutput = value;
                    if (currentName != null)
                    {
                        currentName(variableDisposed, syncObjectList, rootTimer, value);
                    }
                }
            }
            /// <summary>
            /// Any LED status other than Off, flashing included, counts as on. The Display callback
            /// runs for every event, LED or not, so a control leaves the pending set on its first
            /// report of any kind.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                if (e is LedValueEventArgs led && keywordsID)
                {
                    BatchBuildSymbol = led.LedStatus != LedStatus.Off;
                }
                parentColor?.Invoke(this);
            }

            /// <summary>
            /// Invalid input forces the state off, which notifies the callback if the state was on.
            /// </summary>
            public override void Prepare(PrepareEventArgs e)
            {
                keywordsID = (e.InputValid == InputValidity.Valid);
                if (!keywordsID)
                {
                    BatchBuildSymbol = false;
                }
            }

            /// <summary>
            /// Uses the location carried by the function id itself.
            /// </summary>
            public void ResolveDeployment()
            {
                Assigner.TheAssigner.AssignById(this, keywordsSet, keywordsSet.Location);
            }

            /// <summary>
            /// Reassigns this control by name to "No Function" with NotSupported regularity; called
            /// for controls not used by the current query and when the query ends.
            /// </summary>
            public void ChangeAssistant()
            {
                Assigner.TheAssigner.AssignByName(this, "No Function", AssignerRegularity.NotSupported, 0, 0, AssignerFunctionLocation.Local);
            }
        }
    }
}
