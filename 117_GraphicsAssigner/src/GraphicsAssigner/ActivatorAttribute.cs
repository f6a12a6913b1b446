using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsAssigner
{
    /// <summary>
    /// Wraps another path list and overlays path entries received for the looked-up reference;
    /// reads fall back to the wrapped list when an index is not buffered.
    /// </summary>
    public class ActivatorAttribute : TeltanexEventArgs
    {
        /// <summary>
        /// Stores the path entries received so far, keyed by their index.
        /// </summary>
        private readonly Dictionary<int, RegularAndRegularity> bufferedPaths = new Dictionary<int, RegularAndRegularity>();
        /// <summary>
        /// Identifies the helper control which queries the formats of the
        /// reference being looked up.
        /// </summary>
        private readonly AutoEventAssignerControl helperControl;
        /// <summary>
        /// Provides the connectivity.
        /// </summary>
        private TeltanexEventArgs source;
        /// <summary>
        /// The ID of the reference to look up. -1 to disable.
        /// </summary>
        private int lookupIndex = -1;
        /// <summary>
        /// The parent's ID.
        /// </summary>
        private int parentRegular;
        /// <summary>
        /// The parent's regularity.
        /// </summary>
        private AssignerRegularity parentRegularity;
        /// <summary>
        /// The lowest index currently buffered. -1 if nothing is buffered.
        /// </summary>
        private int oldestIndex = -1;
        /// <summary>
        /// The highest index currently buffered. -1 if nothing is buffered.
        /// </summary>
        private int newestIndex = -1;

        public ActivatorAttribute(TeltanexEventArgs nextPropStore)
        {
            source = nextPropStore;
            helperControl = new AutoEventAssignerControl("SpillHelperCtl", AssignerRegularity.ArrayAssigner, 0, 0);
            helperControl.DisplayChanged += OnHelperDisplayChanged;
            source.handlerDisposed += OnSourceUpdated;
        }

        /// <summary>
        /// This is just a declaration required by the interface.
        /// </summary>
        event WindowSiteServerLayout TeltanexEventArgs.TestClient
        {
            add { }
            remove { }
        }

        /// <summary>
        /// This is just a declaration required by the interface.
        /// </summary>
        event TreeNodeInvokerServerLayout TeltanexEventArgs.RebuildNetwork
        {
            add { }
            remove { }
        }

        /// <summary>
        /// The dictionary containing the data fields that are buffered.
        /// </summary>
        public Dictionary<int, RegularAndRegularity> RegisterQueue => bufferedPaths;

        /// <summary>
        /// The ID of the reference currently looked up.
        /// </summary>
        public int ListDeployment => parentRegular;

        /// <summary>
        /// The regularity of the reference currently looked up.
        /// </summary>
        public AssignerRegularity DeployWindow => parentRegularity;

        /// <summary>
        /// This event is raised when the method updates.
        /// </summary>
        public event DiskFactoryServerLayout handlerDisposed;

        private void OnHelperDisplayChanged(object sender, ValueEventArgs args)
        {
            if (
                  //  we care only about path list updates here
                  !(args is PathListValueEventArgs e) ||
                  e.PathIds == null ||
                  !e.PathIds.Any()
                )
                return;

            // Buffered indices start just after the looked-up index, so the first entry lands at
            // lookupIndex + 1.
            var index = lookupIndex;
            var replacedOldestIndex = index;
            var replacedNewestIndex = index;
            int defaultOldestIndex;
            int defaultNewestIndex;

            lock (bufferedPaths)
            {
                // Each update replaces the whole buffer; entries from an earlier list are never
                // kept.
                bufferedPaths.Clear();

                var count = e.PathIds.Count;
                // A list of one entry buffers nothing, so lookups fall through to the wrapped
                // list.
                if (count > 1)
                {
                    for (var i = 0; i < count; i++)
                    {
                        index++;
                        //  instance references available are limited in batches of 12
                        if (index % 12 == 0)
                        {
                            // Indices stay within the batch of 12 that holds the looked-up index:
                            // with lookupIndex 10, entries go to 11, then 12 wraps back to 0, then
                            // 1, 2 and so on.
                            index -= 12;
                            // After a wrap the lowest reported index is the wrapped one, not the
                            // looked-up index.
                            replacedOldestIndex = index;
                        }
                        else
                            replacedNewestIndex = index;

                        var path = e.PathIds[i];
                        var entry = new RegularAndRegularity(path.Regularity, e.PathIds[i].Regular);

                        bufferedPaths[index] = entry;
                    }
                }

                // The reported range covers both the old and the new buffered indices, so
                // listeners repaint strips that lost entries as well as strips that gained them.
                defaultOldestIndex = replacedOldestIndex;
                if (oldestIndex >= 0 && oldestIndex < replacedOldestIndex)
                    defaultOldestIndex = oldestIndex;
                defaultNewestIndex = replacedNewestIndex;
                if (newestIndex > replacedNewestIndex)
                    defaultNewestIndex = newestIndex;
                // The stored range keeps only the new indices, unlike the wider range reported to
                // listeners.
                oldestIndex = replacedOldestIndex;
                newestIndex = replacedNewestIndex;
            }

            //  notify any connected controls that we have updated
            handlerDisposed?.Invoke(defaultOldestIndex, defaultNewestIndex);
        }

        private void ClearLookup()
        {
            var previousOldestIndex = -1;
            var previousNewestIndex = -1;
            // Unassigning the helper stops further path list updates from refilling the buffer.
            Assigner.TheAssigner.AssignByName(helperControl, "No Function", AssignerRegularity.WriteAssigner, 0, 0, AssignerFunctionLocation.ControlSurfaceAndOnAir);
            //  if we had a mapping, mark it as gone and notify listeners of the update
            lock (bufferedPaths)
            {
                if (lookupIndex >= 0)
                {
                    lookupIndex = -1;
                    previousOldestIndex = oldestIndex;
                    previousNewestIndex = newestIndex;
                    oldestIndex = -1;
                    newestIndex = -1;
                    bufferedPaths.Clear();
                }
            }

            if (previousOldestIndex >= 0)
            {
                // By this point both stored indices are -1, so listeners receive the range saved
                // before it was cleared.
                handlerDisposed?.Invoke(previousOldestIndex, previousNewestIndex);
            }
        }

        /// <summary>
        /// A negative argument clears the lookup; otherwise the reference at that index in the
        /// wrapped list is looked up.
        /// </summary>
        public void DisableActivator(int nextPropStore)
        {
            //  special case: a negative index disables the lookup
            if (nextPropStore < 0)
            {
                ClearLookup();
                return;
            }

            // The lookup only proceeds when the wrapped list resolves the index; the out values
            // are written to the parent fields before the master check.
            if (lookupIndex == nextPropStore
                //  don't look this up if we have buffered data input that would allow us to directly access the mapping result
                || bufferedPaths.ContainsKey(nextPropStore)
                || !source.DisconnectEditor(nextPropStore, out parentRegular, out parentRegularity)) return;

            lookupIndex = nextPropStore;
            // Only master regularities have slave formats to query; any other regularity clears
            // the current lookup.
            if (AssignerRegularityHelper.IsMasterRegularity(parentRegularity))
            {
                Assigner.TheAssigner.AssignByName(helperControl, "FormatSlaves", parentRegularity, parentRegular, 0, AssignerFunctionLocation.ControlSurface);
            }
            else
            {
                ClearLookup();
            }
        }

        /// <summary>
        /// Updates from the wrapped list are forwarded unchanged to this object's listeners.
        /// </summary>
        private void OnSourceUpdated(int oldest, int newest)
        {
            handlerDisposed?.Invoke(oldest, newest);
        }

        /// <summary>
        /// This just passes through to the connected method
        /// except when the queried index has data in the buffer.
        /// </summary>
        /// <param name="nextPropStore">The data fields list index</param>
        /// <param name="syncObjectCache">The slot id</param>
        /// <param name="activeManager">The video format</param>
        /// <returns>Success</returns>
        public bool DisconnectEditor(int nextPropStore, out int syncObjectCache, out AssignerRegularity activeManager)
        {
            lock (bufferedPaths)
            {
                // Buffered entries take precedence over the wrapped list for the same index.
                if (bufferedPaths.TryGetValue(nextPropStore, out var entry))
                {
                    syncObjectCache = entry.Regular;
                    activeManager = entry.Regularity;
                    return true;
                }
            }

            return source.DisconnectEditor(nextPropStore, out syncObjectCache, out activeManager);
        }

        /// <summary>
        /// Passes through to the connected method.
        /// </summary>
        public int GenerateOutline()
        {
            return source.GenerateOutline();
        }

        /// <summary>
        /// Get the deployment of the last reference currently buffered.
        /// </summary>
        public bool ClearMenu(out int nextPropStore, out AssignerRegularity syncObjectCache)
        {
            //  last index in the connected method is ours - 1
            int lastIndex = GenerateOutline() - 1;

            lock (bufferedPaths)
            {
                // The last index is taken from the wrapped list's count, so a buffered entry there
                // overrides the wrapped value.
                if (bufferedPaths.TryGetValue(lastIndex, out var entry))
                {
                    nextPropStore = entry.Regular;
                    syncObjectCache = entry.Regularity;
                    return true;
                }
            }

            return source.ClearMenu(out nextPropStore, out syncObjectCache);
        }

        /// <summary>
        /// Ask the connected method for the index referenced by the given query.
        /// If that index is buffered with a different reference it is dropped;
        /// a buffered index from the given start onwards with an identical
        /// reference is returned instead.
        /// </summary>
        /// <param name="nextPropStore">The index to start searching from.</param>
        /// <param name="syncObjectCache">The slot id of the reference.</param>
        /// <param name="activeManager">The video format of the reference.</param>
        public int SaveMenu(int nextPropStore, int syncObjectCache, AssignerRegularity activeManager)
        {
            // The wrapped list is queried first; its answer is then checked against the buffer.
            var indexOfWanted = source.SaveMenu(nextPropStore, syncObjectCache, activeManager);
            lock (bufferedPaths)
            {
                // Dictionary key order is not guaranteed, so which matching index is returned
                // first depends on insertion order.
                foreach (var index in bufferedPaths.Keys)
                {
                    if (index == indexOfWanted)
                    {
                        // A buffered entry at the wrapped list's answer that differs from the
                        // wanted reference hides that answer.
                        if (bufferedPaths[index].Regular != syncObjectCache || bufferedPaths[index].Regularity != activeManager)
                            indexOfWanted = -1;
                    }
                    //  if there are duplicates, use the later index
                    if (index >= nextPropStore && bufferedPaths[index].Regular == syncObjectCache
                        && bufferedPaths[index].Regularity == activeManager)
                    {
                        return index;
                    }
                }
            }

            return indexOfWanted;
        }

        /// <summary>
        /// Always returns -1.
        /// </summary>
        public int IncreaseWindow()
        {
            return -1;
        }

        public TeltanexEventArgs TestPath()
        {
            return source;
        }
    }
}
