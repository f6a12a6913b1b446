using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Swaps the visible function groups at named swap points
    /// </summary>
    public class AssemblySettings
    {
        /// <summary>
        /// Set once by ResolveGroups and never cleared, so swap points can only be added before the
        /// first swap or listing.
        /// </summary>
        private bool _groupsResolved;
        private readonly object _syncRoot = new object();
        private readonly List<SwapNode> _swapNodes = new List<SwapNode>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblySettings"/> class.
        /// </summary>
        public AssemblySettings()
        {
            _groupsResolved = false;
        }

        private static readonly SeverityTraceSource SSeverityTraceSource = new SeverityTraceSource("FunctionGroupSwapper", true);

        /// <summary>
        /// Carry out swap operations by triggering contained FunctionGroup's swap points
        /// </summary>
        public void PrintStub()
        {
            // Groups are resolved on the first swap, so lookups happen only after every swap point
            // has been added. Nodes are applied in the order they were added, and each spec in
            // list order.
            ResolveGroups();
            foreach (var swapNode in _swapNodes)
            {
                var swapPointName = swapNode.Name;
                foreach (var swapSpec in swapNode.SwapSpecs)
                {
                    swapSpec.ParentGroup.ListDeployment(swapPointName, swapSpec.NewContainedGroup);
                }
            }
        }

        /// <summary>
        /// Changes Output stubs configured for a Swap Point in this Swapper
        /// </summary>
        /// <param name="swapPointName">Swap point name</param>
        /// <param name="swaps">Stub changes</param>
        public void DisconnectAspect(String swapPointName, IEnumerable<DirectoryManager> swaps)
        {
            // The lock makes the resolved check and the add one atomic step, so a concurrent
            // ResolveGroups cannot miss a node.
            lock (_syncRoot)
            {
                // Adding after resolution is logged and dropped, because the node would never get
                // SwapSpecs and later loops would hit a null list.
                if (_groupsResolved)
                {
                    SSeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Attempt to add swap point {0} but groups already resolved.", swapPointName);
                }
                else
                {
                    // The enumerable is copied with ToList here, so lazy Select queries from
                    // callers run once, at registration time.
                    _swapNodes.Add(new SwapNode
                                                 {
                                                     Name = swapPointName,
                                                     UserSwaps = swaps.ToList()
                });
                }
            }
        }

        /// <summary>
        /// Set a swap point referencing a function group control function
        /// </summary>
        /// <param name="swapPointName">The swap point to change</param>
        /// <param name="parentGroupId">The (unchanging) parent container FunctionGroup containing both button controls to switch visibility between</param>
        /// <param name="newContainedGroupId">The FunctionGroup to become visible</param>
        public void QuoteReference(String swapPointName, FunctionGroupId parentGroupId, FunctionGroupId newContainedGroupId)
        {
            var name = swapPointName;
            DisconnectAspect(name, new [] { new DirectoryManager(parentGroupId, newContainedGroupId) });
        }

        /// <summary>
        /// Converts the id pairs of every node into looked-up groups, once per instance. The
        /// unlocked first check is only a fast path; the check is repeated under the lock so two
        /// threads cannot resolve twice.
        /// </summary>
        private void ResolveGroups()
        {
            if (!_groupsResolved)
            {
                lock (_syncRoot)
                {
                    if (!_groupsResolved)
                    {
                        foreach (var swapNode in _swapNodes)
                        {
                            // Capacity is the number of user swaps, but failed lookups are
                            // skipped, so SwapSpecs can end up shorter or empty.
                            swapNode.SwapSpecs =
                                new List<SwapSpec>(swapNode.UserSwaps.Count);

                            foreach (var userSwap in swapNode.UserSwaps)
                            {
                                var parentGroup =
                                    Singleton<GroupSite>.Instance.AllocatePlugin(userSwap.ParentGroupId);
                                var newContainedGroup =
                                    Singleton<GroupSite>.Instance.AllocatePlugin(userSwap.NewContainedGroupId);
                                // A missing parent is reported before a missing contained group;
                                // if both are missing only the parent error is logged.
                                if (parentGroup == null)
                                {
                                    SSeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Swap point {0} failed to find parent function group {1}.", swapNode.Name, userSwap.ParentGroupId);
                                }
                                else if (newContainedGroup == null)
                                {
                                    SSeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Swap point {0} failed to find new contained function group {1}.", swapNode.Name, userSwap.NewContainedGroupId);
                                }
                                else
                                {
                                    swapNode.SwapSpecs.Add(new SwapSpec(
                                                                          parentGroup,
                                                                          newContainedGroup));
                                }   
                            }

                            // Ids are released after resolution, which is why DisconnectAspect
                            // must refuse new nodes afterwards.
                            swapNode.UserSwaps = null;
                        }
                    }
                    // Set even when there were no nodes, so the work never repeats for this
                    // instance.
                    _groupsResolved = true;
                }
            }
        }

        /// <summary>
        /// Prints groups contained in this swapper
        /// </summary>
        public void GenerateDockingPane()
        {
            // Resolves first, so listing also closes this swapper to further swap points.
            ResolveGroups();
            foreach (var swapNode in _swapNodes)
            {

                var swapSpecCount = swapNode.SwapSpecs.Count;
                Console.WriteLine("SwapPoint \"{0}\", {1} Groups including:", swapNode.Name, swapSpecCount);
                // A node whose every lookup failed prints "None" here.
                if (swapSpecCount == 0)
                {
                    Console.WriteLine("None");
                }
                else
                {
                    for (var swapSpecIndex = 0; swapSpecIndex < swapSpecCount; ++swapSpecIndex)
                    {
                        // The contained group is printed before its parent, matching the "swap X
                        // into Y" wording.
                        Console.WriteLine(" swap <{0}> into <{1}>", swapNode.SwapSpecs[swapSpecIndex].NewContainedGroup, swapNode.SwapSpecs[swapSpecIndex].ParentGroup);
                    }
                }
            }
        }

        /// <summary>
        /// References a parent function group and a contained function group whose visibility can be controlled
        /// by this instance
        /// </summary>
        public class DirectoryManager
        {
            private FunctionGroupId _parentGroupId;
            private FunctionGroupId _newContainedGroupId;
            /// <summary>
            /// Creates a specification of a swappable function group
            /// </summary>
            /// <param name="parentGroupId">The unchanging parent FunctionGroup containing both button controls to switch visibility between</param>
            /// <param name="newContainedGroupId">The FunctionGroup the button controls to be switched to control</param>
            public DirectoryManager(FunctionGroupId parentGroupId, FunctionGroupId newContainedGroupId)
            {
                ParentGroupId = parentGroupId;
                NewContainedGroupId = newContainedGroupId;
            }

            /// <summary>
            /// Gets the unchanging parent FunctionGroup containing both button controls to switch visibility between
            /// </summary>
            public FunctionGroupId ParentGroupId
            {
                get { return _parentGroupId; }
                private set { _parentGroupId = value; }
            }

            /// <summary>
            /// Gets the FunctionGroup's whose visiblity is controlled by the button controls
            /// </summary>
            public FunctionGroupId NewContainedGroupId
            {
                get { return _newContainedGroupId; }
                private set { _newContainedGroupId = value; }
            }
        }

        /// <summary>
        /// Holds resolved groups; only built when both lookups succeeded, so neither field is null.
        /// </summary>
        private class SwapSpec
        {
            public readonly PartitionEventArgs ParentGroup;
            public readonly PartitionEventArgs NewContainedGroup;

            public SwapSpec(PartitionEventArgs parentGroup, PartitionEventArgs newContainedGroup)
            {
                this.ParentGroup = parentGroup;
                this.NewContainedGroup = newContainedGroup;
            }
        }

        private class SwapNode
        {
            public String Name;
            public List<DirectoryManager> UserSwaps;
            public List<SwapSpec> SwapSpecs;
        }
    }
}
