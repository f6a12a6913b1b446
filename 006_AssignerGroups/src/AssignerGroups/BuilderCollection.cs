/*
 * Collects named swap points, each a list of parent and new-contained function group id pairs, and
 * later applies them by calling Swap on each parent group. AddGroups and AddGroup only record ids,
 * under a lock. The first Swap or ShowSwapInfo call turns the ids into FunctionGroup objects
 * through the GroupManager singleton. After that the resolved flag stays set, and any later
 * AddGroups call is traced as an error and dropped, so every swap point must be added before the
 * first Swap or ShowSwapInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Holds a collection of <see cref="FunctionGroup"/>s which contain <see cref="GroupSelectionFunction" />s.
    /// Each function is attached to another function group 
    /// </summary>
    public class FunctionGroupSwapper
    {
        public FunctionGroupSwapper()
        {
            m_groupsResolved = false;
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("FunctionGroupSwapper", true);

        /// <summary>
        /// Applies each resolved pair in the order the swap points and their members were added,
        /// passing the swap point name to the parent group's Swap. Pairs whose groups could not be
        /// found were dropped during resolution, so they are skipped here without a further
        /// message.
        /// </summary>
        public void Swap()
        {
            // Ensure all group attachements have been resolved - if adding components to containers
            // they may not have been available intially, which would lead to null reference exceptions.
            ResolveGroups();

            foreach(SwapPointDescriptor selectionDescriptor in m_selectionDescriptions)
            {
                string switchName = selectionDescriptor.SwapPointName;
                foreach (ResolvedSwap swapEntry in selectionDescriptor.ResolvedSwaps)
                    swapEntry.ParentGroup.Swap(switchName, swapEntry.NewContainedGroup);
            }
        }

        public void AddGroups(string swapPointName, IEnumerable<SwapFunctionGroupIdPair> members)
        {
            // lockTaken lets the finally block release the monitor only if Enter actually acquired
            // it, even when Enter itself throws.
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(m_syncObject, ref lockTaken);

                // After resolution the stored id lists are never read again, so a late swap point
                // is rejected rather than kept. The members sequence is copied with ToList, so
                // later changes to the caller's sequence have no effect, and a null sequence
                // throws.
                if (m_groupsResolved)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Attempt to add swap point {0} but groups already resolved.", swapPointName);
                }
                else
                {
                    // Store the information about this group.
                    m_selectionDescriptions.Add(new SwapPointDescriptor
                        {
                            SwapPointName = swapPointName,
                            Members = members.ToList()
                        });

                }
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(m_syncObject);
            }
        }

        /// <summary>
        /// Registers a swap point with a single pair. Calling it twice with the same name creates
        /// two separate descriptors, and Swap applies both.
        /// </summary>
        public void AddGroup(string swapPointName, FunctionGroupId parentGroupId, FunctionGroupId newContainedGroupId)
        {
            string switchName = swapPointName;
            AddGroups(switchName, new[] { new SwapFunctionGroupIdPair(parentGroupId, newContainedGroupId) });
        }

        /// <summary>
        /// Double-checked lock: the unlocked test skips the monitor on every call after the first,
        /// and the test inside the lock stops two concurrent first callers from resolving twice.
        /// </summary>
        private void ResolveGroups()
        {
            if (!m_groupsResolved)
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(m_syncObject, ref lockTaken);

                    if (!m_groupsResolved)
                    {
                        foreach (SwapPointDescriptor selectionDescriptor in m_selectionDescriptions)
                        {
                            selectionDescriptor.ResolvedSwaps = new List<ResolvedSwap>(selectionDescriptor.Members.Count);
                            foreach (SwapFunctionGroupIdPair entry in selectionDescriptor.Members)
                            {
                                // A pair is kept only if both ids resolve. The parent is tested
                                // first, so when both are missing only the parent failure is
                                // traced.
                                FunctionGroup parentFg = Singleton<GroupManager>.Instance.FindFunctionGroup(entry.ParentGroupId);
                                FunctionGroup swappingInFg = Singleton<GroupManager>.Instance.FindFunctionGroup(entry.NewContainedGroupId);
                                if (parentFg == null)
                                {
                                    s_trace.TraceEvent(TraceEventType.Error, 0, "Swap point {0} failed to find parent function group {1}.", selectionDescriptor.SwapPointName, entry.ParentGroupId);
                                }
                                else if (swappingInFg == null)
                                {
                                    s_trace.TraceEvent(TraceEventType.Error, 0, "Swap point {0} failed to find new contained function group {1}.", selectionDescriptor.SwapPointName, entry.NewContainedGroupId);
                                }
                                else
                                {
                                    selectionDescriptor.ResolvedSwaps.Add(new ResolvedSwap(parentFg, swappingInFg));
                                }
                            }
                            // From here on only ResolvedSwaps is valid for this descriptor.
                            selectionDescriptor.Members = null;
                        }
                    }

                    // The flag is set even if some pairs failed, so resolution is never retried.
                    m_groupsResolved = true;
                }
                finally
                {
                    if (lockTaken) System.Threading.Monitor.Exit(m_syncObject);
                }
            }
        }

        /// <summary>
        /// Prints each swap point with its count of resolved pairs, then one line per pair with the
        /// new group before the parent, or None when no pair resolved. It also triggers resolution,
        /// which closes the swapper to further AddGroups calls.
        /// </summary>
        public void ShowSwapInfo()
        {
            ResolveGroups();

            foreach (SwapPointDescriptor selDesc in m_selectionDescriptions)
            {
                int count = selDesc.ResolvedSwaps.Count;
                System.Console.WriteLine(@"SwapPoint ""{0}"", {1} Groups including:", selDesc.SwapPointName, count);
                if (count == 0)
                {
                    System.Console.WriteLine("None");
                }
                else
                {
                    for (int index = 0; index < count; index++)
                        System.Console.WriteLine(" swap <{0}> into <{1}>", selDesc.ResolvedSwaps[index].NewContainedGroup, selDesc.ResolvedSwaps[index].ParentGroup);
                }
            }
        }

        #region Inner Classes

        /// <summary>
        /// Id pair passed to AddGroups; the setters are private, so both values are fixed at
        /// construction.
        /// </summary>
        public class SwapFunctionGroupIdPair
        {
            public SwapFunctionGroupIdPair(FunctionGroupId parentGroupId, FunctionGroupId newContainedGroupId)
            {
                ParentGroupId = parentGroupId;
                NewContainedGroupId = newContainedGroupId;
            }

    		private FunctionGroupId _mParentGroupId;
		    public FunctionGroupId ParentGroupId
		    {
			    get { return _mParentGroupId; }
			    private set { _mParentGroupId = value; }
		    }

            private FunctionGroupId _mNewContainedGroupId;
		    public FunctionGroupId NewContainedGroupId
		    {
			    get { return _mNewContainedGroupId; }
			    private set { _mNewContainedGroupId = value; }
		    }
        }

        /// <summary>
        /// Looked-up groups built by ResolveGroups; both fields are non-null because a pair is
        /// added only when both lookups succeed.
        /// </summary>
        private class ResolvedSwap
        {
            public readonly FunctionGroup ParentGroup;
            public readonly FunctionGroup NewContainedGroup;
            public ResolvedSwap(FunctionGroup parentGroup, FunctionGroup newContainedGroup)
            {
                ParentGroup = parentGroup;
                NewContainedGroup = newContainedGroup;
            }
        }

        /// <summary>
        /// Members holds the ids until resolution, and ResolvedSwaps holds the groups afterwards;
        /// ResolvedSwaps stays null until then.
        /// </summary>
        private class SwapPointDescriptor
        {
            public string SwapPointName;
            public List<SwapFunctionGroupIdPair> Members;
            public List<ResolvedSwap> ResolvedSwaps;
        }

        #endregion


        /// <summary>
        /// Written only inside the lock, but read without it on the fast path of ResolveGroups.
        /// </summary>
        private bool m_groupsResolved;
        private readonly object m_syncObject = new object(); 
        private readonly List<SwapPointDescriptor> m_selectionDescriptions = new List<SwapPointDescriptor>();

    }
}
