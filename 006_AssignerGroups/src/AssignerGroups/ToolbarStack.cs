/*
 * Keeps the singleton registries of control groups and function groups, keyed by the 64-bit hash
 * of each group's id, and routes assignment requests between them. Each registry has its own lock;
 * registering a second group with the same hash is refused with a trace, and lookups return null
 * when nothing is stored. The CopyCommand overloads accept either groups or ids, resolve ids
 * through the lookups, trace and stop if one is missing, and all end in the group-to-group
 * overload that hands the function group to the control group. The constructor also starts the
 * background assignment helper and adds a GROUP command level whose FUNC and CON commands print a
 * stored group to the console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    public class ToolbarStack : Singleton<ToolbarStack>
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("GroupManager", true);

        /// <summary>
        /// Set once by UnregisterView during construction.
        /// </summary>
        public AddinType GroupCmdLevel { get; private set; }

        /// <summary>
        /// Two different ids with the same HashU64 share one key here, so the second group to
        /// register is refused.
        /// </summary>
        private readonly Dictionary<ulong, PaneSite> m_ControlGroups = new Dictionary<ulong, PaneSite>();
        private readonly Dictionary<ulong, ComponentSet> m_FunctionGroups = new Dictionary<ulong, ComponentSet>();
        /// <summary>
        /// Separate locks keep control-group lookups from waiting on function-group work; the
        /// diagnostic commands hold the matching lock for their whole printout.
        /// </summary>
        private readonly object m_ControlGroupsLock = new object();
        private readonly object m_FunctionGroupsLock = new object();

        /// <summary>
        /// Created once in the constructor, which also starts its worker thread.
        /// </summary>
        internal TeltanexInfo GroupContentAssigner { get; private set; }

        public static readonly object nameHandle = new object();

        public ToolbarStack()
        {
            // The assignment helper is created before the diagnostic commands are registered.
            GroupContentAssigner = new TeltanexInfo();
            UnregisterView();
        }


        /// <summary>
        /// Stores the group under the hash of its ChangeDrive id; Dictionary.Add throws
        /// ArgumentException on an existing key, which is caught, so the group stored first stays
        /// and the new one is only traced.
        /// </summary>
        public void FindView(ComponentSet evt)
        {
            lock (m_FunctionGroupsLock)
            {
                try
                {
                    m_FunctionGroups.Add(evt.ChangeDrive.HashU64, evt);
                }
                catch (ArgumentException)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                                       "Failed to store FunctionGroup {0} as it's already stored.  Duplicate group or hash collision.",
                                       evt.ChangeDrive);
                }
            }
        }

        /// <summary>
        /// Same rule as FindView for control groups, keyed by the hash of CloseConfig; a duplicate
        /// leaves the first group in place.
        /// </summary>
        public void CheckToolbox(PaneSite evt)
        {
            lock (m_ControlGroupsLock)
            {
                try
                {
                    m_ControlGroups.Add(evt.CloseConfig.HashU64, evt);
                }
                catch (ArgumentException)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                                       "Failed to store ControlGroup {0} as it's already stored.  Duplicate group or hash collision.",
                                       evt.CloseConfig);
                }
            }
        }

        /// <summary>
        /// Returns null when no function group with this id's hash is stored; the lock covers only
        /// the lookup.
        /// </summary>
        public ComponentSet UncheckWindow(FunctionGroupId id)
        {
            ComponentSet @group = null;

            lock (m_FunctionGroupsLock)
            {
                m_FunctionGroups.TryGetValue(id.HashU64, out @group);
            }

            return @group;
        }

        /// <summary>
        /// Returns null when no control group with this id's hash is stored.
        /// </summary>
        public PaneSite ProcessQueue(ControlGroupId id)
        {
            PaneSite @group = null;

            lock (m_ControlGroupsLock)
            {
                m_ControlGroups.TryGetValue(id.HashU64, out @group);
            }

            return @group;
        }

        /// <summary>
        /// Every other CopyCommand overload ends here; the message is formatted only when verbose
        /// tracing is on, and the control group's DisconnectBookmark carries out the assignment.
        /// </summary>
        public void CopyCommand(PaneSite controlGroup, ComponentSet functionGroup)
        {
            if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Assigning {0} to {1}", functionGroup, controlGroup);

            controlGroup.DisconnectBookmark(functionGroup);
        }

        /// <summary>
        /// An unknown control group id is traced as an error and nothing is assigned.
        /// </summary>
        public void CopyCommand(ControlGroupId controlGroupId, ComponentSet function)
        {
            PaneSite @group = ProcessQueue(controlGroupId);

            if (@group == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to find Control Group: {0}", controlGroupId);
                return;
            }

            CopyCommand(@group, function);
        }

        /// <summary>
        /// An unknown function group id is traced as an error and nothing is assigned.
        /// </summary>
        public void CopyCommand(PaneSite controlGroup, FunctionGroupId functionGroupId)
        {
            ComponentSet @group = UncheckWindow(functionGroupId);

            if (@group == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to find Function Group: {0}", functionGroupId);
                return;
            }

            CopyCommand(controlGroup, @group);
        }

        /// <summary>
        /// The control group is resolved first, so when it is missing the function group id is
        /// never looked up and only one error is traced.
        /// </summary>
        public void CopyCommand(ControlGroupId controlGroupId, FunctionGroupId functionGroupId)
        {
            PaneSite @group = ProcessQueue(controlGroupId);

            if (@group == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to find Control Group: {0}", controlGroupId);
                return;
            }

            ComponentSet function = UncheckWindow(functionGroupId);

            if (function == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to find Function Group: {0}", functionGroupId);
                return;
            }

            CopyCommand(@group, function);
        }

        /// <summary>
        /// Hands straight to the group's OrderTreeNode with no lookup or lock.
        /// </summary>
        public void  HideSelection(PaneSite evt)
        {
                evt.OrderTreeNode();
        }

        /// <summary>
        /// An unknown id is traced under the name AssignNoFunctions and no call is made.
        /// </summary>
        public void HideSelection(ControlGroupId controlGroupId)
        {
            PaneSite @group = ProcessQueue(controlGroupId);

            if (@group == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "AssignNoFunctions failed to find Control Group: {0}",
                                   controlGroupId);
                return;
            }

            HideSelection(@group);
        }

        /// <summary>
        /// Fetches the existing ASSigner command level, builds the GROUP level with its two
        /// commands, and only then attaches GROUP beneath it.
        /// </summary>
        private void UnregisterView()
        {
            AddinType ce_class = ControlToken.Instance.DisposePlugin("ASSigner");
            GroupCmdLevel = new AddinType("GROUP", "Assigner groups diagnostics");
            // FUNC takes the four id parts as named arguments and the flags a, c, s and i, and is
            // handled by ChangeTreeNode.
            GroupCmdLevel.ToggleConnection(new Symbol("FUNC",
                                                      "Show info on a FunctionGroup",
                                                      ChangeTreeNode,
                                                      new MenuItemResolver("name",
                                                                        "The name of the FunctionGroup"),
                                                      new MenuItemResolver("regularity",
                                                                        "The regularity of the FunctionGroup"),
                                                      new MenuItemResolver("regular",
                                                                        "The regularity of the FunctionGroup"),
                                                      new MenuItemResolver("index",
                                                                        "The regularity of the FunctionGroup"),
                                                      new OutlineEditor('a',
                                                                       "assignments",
                                                                       "Show the FunctionGroup's assignments"),
                                                      new OutlineEditor('c',
                                                                       "contents",
                                                                       "Show the FunctionGroup's contents"),
                                                      new OutlineEditor('s',
                                                                       "swap",
                                                                       "Show the FunctionGroup's swap points"),
                                                      new OutlineEditor('i',
                                                                       "info",
                                                                       "Show type-specific info for the FunctionGroup")));
            // CON takes the same four id parts and only the flags a and c, and is handled by
            // ResolveAction.
            GroupCmdLevel.ToggleConnection(new Symbol("CON",
                                                      "Show info on a ControlGroup",
                                                      ResolveAction,
                                                      new MenuItemResolver("name",
                                                                        "The name of the ControlGroup"),
                                                      new MenuItemResolver("regularity",
                                                                        "The regularity of the ControlGroup"),
                                                      new MenuItemResolver("regular",
                                                                        "The regularity of the ControlGroup"),
                                                      new MenuItemResolver("index",
                                                                        "The regularity of the ControlGroup"),
                                                      new OutlineEditor('a',
                                                                       "assignments",
                                                                       "Show the ControlGroup's assignments"),
                                                      new OutlineEditor('c',
                                                                       "contents",
                                                                       "Show the ControlGroup's contents")));

            // Attached last, so the level is complete before it becomes reachable.
            ce_class.ToggleConnection(GroupCmdLevel);
        }

        private void ChangeTreeNode(StreamStream evt)
        {
            string name;
            AssignerRegularity regularity;
            int regular, index;

            // The && chain stops at the first argument that is missing or fails to parse, and then
            // nothing is printed at all.
            if (evt.DisconnectServer("name", out name) &&
                evt.AttachContext("regularity", out regularity) &&
                evt.DisableNode("regular", out regular) &&
                evt.DisableNode("index", out index))
            {
                // The rebuilt id is looked up by hash, so it finds whichever stored group has the
                // same HashU64.
                FunctionGroupId id = new FunctionGroupId(name, regularity, regular, index);

                bool outputAssignments = evt.AttachAssistant("assignments");
                bool outputContents = evt.AttachAssistant("contents");
                bool outputSwaps = evt.AttachAssistant("swap");
                bool outputInfo = evt.AttachAssistant("info");

                // Held for the whole printout, so a FindView call on another thread waits until
                // the output is finished.
                lock (m_FunctionGroupsLock)
                {
                    ComponentSet group;

                    if (!m_FunctionGroups.TryGetValue(id.HashU64, out group))
                    {
                        Console.WriteLine("Failed to find Function Group {0}", id);
                        return;
                    }

                    // The header is always printed; the optional sections follow in the fixed
                    // order info, contents, assignments, swaps, whatever order the flags were
                    // given in, each after a blank line.
                    Console.WriteLine("Function group {0} ({1} Functions, {2} Groups)",
                                      id,
                                      group.SplitControl,
                                      group.GenerateSymbol);

                    if (outputInfo)
                    {
                        Console.WriteLine();
                        group.ChangeGroup();
                    }

                    if (outputContents)
                    {
                        Console.WriteLine();
                        group.CloseMethod();
                    }

                    if (outputAssignments)
                    {
                        Console.WriteLine();
                        group.IncreaseServer();
                    }

                    if (outputSwaps)
                    {
                        Console.WriteLine();
                        group.DeleteRegistry();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors ChangeTreeNode for control groups: it parses the same four id parts and prints
        /// nothing if any is missing.
        /// </summary>
        private void ResolveAction(StreamStream evt)
        {
            string name;
            AssignerRegularity regularity;
            int regular, index;

            if (evt.DisconnectServer("name", out name) &&
                evt.AttachContext("regularity", out regularity) &&
                evt.DisableNode("regular", out regular) &&
                evt.DisableNode("index", out index))
            {
                ControlGroupId id = new ControlGroupId(name, regularity, regular, index);

                bool outputAssignments = evt.AttachAssistant("assignments");
                bool outputContents = evt.AttachAssistant("contents");

                // As with function groups, the lock is held for the whole printout and blocks
                // CheckToolbox until it ends.
                lock (m_ControlGroupsLock)
                {
                    PaneSite group;

                    if (!m_ControlGroups.TryGetValue(id.HashU64, out group))
                    {
                        Console.WriteLine("Failed to find Control Group {0}", id);
                        return;
                    }

                    Console.WriteLine("Control group {0} ({1} Controls, {2} Groups)",
                                      id,
                                      @group.DisableNode,
                                      group.ChangeMethod);

                    // The disconnected banner depends only on the group's FindDockingPane state
                    // and appears even when no flags are given.
                    if (@group.FindDockingPane)
                    {
                        Console.WriteLine();
                        Console.WriteLine("*** DISCONNECTED FROM CONTROLS ***");
                    }

                    // Assignments print before contents, after a blank line each, regardless of
                    // flag order.
                    if (outputAssignments)
                    {
                        Console.WriteLine();
                        group.ChangeNetwork();
                    }

                    if (outputContents)
                    {
                        Console.WriteLine();
                        group.CleanTeltanex();
                    }
                }
            }
        }
    }
}
