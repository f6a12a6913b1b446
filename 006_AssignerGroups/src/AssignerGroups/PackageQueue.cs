/*
 * Keeps registries of Control Groups and Function Groups keyed by hash, answers lookups by id, and
 * routes assignment requests between them. Each dictionary has its own lock, and registration,
 * lookup and the diagnostic commands take only the lock of the dictionary they touch. The
 * constructor creates a DeploymentStream and registers a GROUP command level under an ASSigner
 * solution, whose FUNC and CON commands print details of one stored group. The DeleteCommand
 * overloads resolve any id arguments to stored groups, log an error for a group that is not found,
 * and end in controlGroup.QuoteDeployment(functionGroup).
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.AssignerGroups
{
    public class PackageQueue : Singleton<PackageQueue> 
	{
        private DatabaseSite groupCmdLevel;

        public DatabaseSite GroupCmdLevel
        {
            get { return groupCmdLevel; }
            private set { groupCmdLevel = value; }
        }

        /// <summary>
        /// Created in the constructor; it starts its own background thread on construction, so each
        /// PackageQueue instance starts one worker.
        /// </summary>
        DeploymentStream groupContentAssigner = null;
        internal DeploymentStream GroupContentAssigner { get { return groupContentAssigner; } private set { groupContentAssigner = value; } }

        /// <summary>
        /// Stored under ShowDevice.HashU64 of each group but looked up by ControlGroupId.HashU64,
        /// so those two hashes must agree for a stored group to be found.
        /// </summary>
        private readonly Dictionary<ulong, AspectToken> controlGroups = new Dictionary<ulong, AspectToken>();
        /// <summary>
        /// Stored under ClearPath.HashU64 and looked up by FunctionGroupId.HashU64; the same
        /// agreement between the two hashes is needed here.
        /// </summary>
        private readonly Dictionary<ulong, DomainService> functionGroups = new Dictionary<ulong, DomainService>();
		/// <summary>
		/// Separate locks let control and function work proceed independently; no method here holds
		/// both at once, even the overload that resolves both ids, which takes them one after the
		/// other.
		/// </summary>
		private readonly object controlGroupsLock = new object();
		private readonly object functionGroupsLock = new object();

#region Trace Sources

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("GroupManager", true);
        public static readonly object uriCache = new object();

#endregion


        public PackageQueue()
        {
            GroupContentAssigner = new DeploymentStream();


            // Registers the console commands, whose handlers read the dictionaries under the same
            // locks the public methods use.
            DisconnectEditor();
        }

        public void RebuildEditor(DomainService functionGroup)
        {
            lock (functionGroupsLock)
            {
                try
                {
                    // Dictionary.Add throws ArgumentException on an existing key, so a second
                    // group with the same hash is rejected and logged and the first one stays
                    // stored.
                    functionGroups.Add(functionGroup.ClearPath.HashU64, functionGroup);
                }
                catch (System.ArgumentException)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to store FunctionGroup {0} as it's already stored.  Duplicate group or hash collision.", functionGroup.ClearPath);
                }
            }

        }

        public void BuildSymbol(AspectToken controlGroup)
        {
            lock (controlGroupsLock)
            {
                try
                {
                    // As with function groups, a duplicate or colliding hash keeps the existing
                    // entry and only logs an error.
                    controlGroups.Add(controlGroup.ShowDevice.HashU64, controlGroup);
                }
                catch (System.ArgumentException)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to store ControlGroup {0} as it's already stored.  Duplicate group or hash collision.", controlGroup.ShowDevice);
                }
            }
        }

        public DomainService AttachVector(FunctionGroupId id)
        {
            DomainService retVal = null;
            lock (functionGroupsLock)
            {
                // TryGetValue leaves retVal null for an unknown id, so every caller must check for
                // null; the group is returned and used after the lock is released.
                functionGroups.TryGetValue(id.HashU64, out retVal);
            }
            return retVal;
        }

        public AspectToken OpenVector(ControlGroupId id)
        {
            AspectToken retVal = null;

            lock (controlGroupsLock)
            {           
                controlGroups.TryGetValue(id.HashU64, out retVal);
            }
            return retVal;
        }

#region Assignment commands
        public void DeleteCommand(AspectToken controlGroup, DomainService functionGroup)
        {
			// The ShouldTrace check skips the trace call entirely when verbose tracing is off.
			if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
			{
				traceSource.TraceEvent(TraceEventType.Verbose, 0, "Assigning {0} to {1}", functionGroup, controlGroup);
			}

            controlGroup.QuoteDeployment(functionGroup);
        }

        /// <summary>
        /// Looks up the Control Group and logs an error if it is not found
        /// </summary>
        public void DeleteCommand(ControlGroupId controlGroupId, DomainService functionGroup)
        {
            // A missing group is only logged; the method returns normally, so the caller gets no
            // sign that nothing was assigned.
            AspectToken aspectToken = OpenVector(controlGroupId);

            if (aspectToken == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find Control Group: {0}", controlGroupId);
            }
            else
            {
                DeleteCommand(aspectToken, functionGroup);
            }
        }

        public void DeleteCommand(AspectToken controlGroup, FunctionGroupId functionGroupId)
        {
            DomainService activePane = AttachVector(functionGroupId);

            if (activePane == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find Function Group: {0}", functionGroupId);
            }
            else
            {
                DeleteCommand(controlGroup, activePane);
            }
        }

        public void DeleteCommand(ControlGroupId controlGroupId, FunctionGroupId functionGroupId)
        {
            AspectToken controlGroup = OpenVector(controlGroupId);
            DomainService functionGroup;

            // The control group is resolved first; if it is missing, the function group is never
            // looked up and only the control error is logged.
            if (controlGroup == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find Control Group: {0}", controlGroupId);
            }
            else if ((functionGroup = AttachVector(functionGroupId)) == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find Function Group: {0}", functionGroupId);
            }
            else
            {
                DeleteCommand(controlGroup, functionGroup);
            }
        }

        /// <summary>
        /// Assigns no functions to the Control Group
        /// </summary>
        public void JoinAction(AspectToken controlGroup)
        {

            controlGroup.SaveDialog();

        }

        /// <summary>
        /// Same not-found handling as the DeleteCommand overloads: log an error and return.
        /// </summary>
        public void JoinAction(ControlGroupId controlGroupId)
        {
            AspectToken controlGroup = OpenVector(controlGroupId);

            if (controlGroup == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "AssignNoFunctions failed to find Control Group: {0}", controlGroupId);
            }
            else
            {
                JoinAction(controlGroup);
            }

        }

#endregion

#region Command Handlers

        private void DisconnectEditor()
        {
            DatabaseScope circuitPoint = DatabaseScope.Instance;
            DatabaseSite rootAction = circuitPoint.AddSolution("ASSigner", null);


            GroupCmdLevel = new DatabaseSite("GROUP", "Assigner groups diagnostics");


            // FUNC needs name, regularity, regular and index, the four parts of a FunctionGroupId;
            // the assignments, contents, swap and info options (a, c, s, i) choose which sections
            // SplitDevice prints.
            GroupCmdLevel.SelectIcon(new ToolbarOptions("FUNC", "Show info on a FunctionGroup", new DriveSite(SplitDevice),
                new StubInfo("name", "The name of the FunctionGroup"),
                new StubInfo("regularity", "The regularity of the FunctionGroup"),
                new StubInfo("regular", "The regularity of the FunctionGroup"),
                new StubInfo("index", "The regularity of the FunctionGroup"),
                new ComponentHelper('a', "assignments", "Show the FunctionGroup's assignments"),
                new ComponentHelper('c', "contents", "Show the FunctionGroup's contents"),
                new ComponentHelper('s', "swap", "Show the FunctionGroup's swap points"),
                new ComponentHelper('i', "info", "Show type-specific info for the FunctionGroup")));


            // CON takes the same four parts for a ControlGroupId and only the assignments and
            // contents options, handled by RegisterQueue.
            GroupCmdLevel.SelectIcon(new ToolbarOptions("CON", "Show info on a ControlGroup", new DriveSite(RegisterQueue),
                new StubInfo("name", "The name of the ControlGroup"),
                new StubInfo("regularity", "The regularity of the ControlGroup"),
                new StubInfo("regular", "The regularity of the ControlGroup"),
                new StubInfo("index", "The regularity of the ControlGroup"),
                new ComponentHelper('a', "assignments", "Show the ControlGroup's assignments"),
                new ComponentHelper('c', "contents", "Show the ControlGroup's contents")));

            rootAction.SelectIcon(GroupCmdLevel);




        }
#endregion

        private void SplitDevice(PluginTable arguments)
        {
            string name;
            AssignerRegularity regularity;
            int regular;
            int index;

            // If any of the four values is absent or fails to parse, the && chain stops at the
            // first false and the command prints nothing at all.
            if (arguments.ExitXmlFile("name", out name) && arguments.SearchComponent<AssignerRegularity>("regularity", out regularity)
                && arguments.ShowDevice("regular", out regular) && arguments.ShowDevice("index", out index))
            {
                // The id is rebuilt from the parsed parts and looked up by its HashU64, so a group
                // is found only if this hash matches the ClearPath hash it was stored under.
                FunctionGroupId groupId = new FunctionGroupId(name, regularity, regular, index);

                bool showAssignments = arguments.UncheckAction("assignments");
                bool showContents = arguments.UncheckAction("contents");
                bool showSwap = arguments.UncheckAction("swap");
                bool showInfo = arguments.UncheckAction("info");

                DomainService functionProperties;

                // All output is written while functionGroupsLock is held, so registrations and
                // lookups of function groups wait until printing is done.
                lock (functionGroupsLock)
                {

                    if (!functionGroups.TryGetValue(groupId.HashU64, out functionProperties))
                    {
                        Console.WriteLine("Failed to find Function Group {0}", groupId);
                        return;
                    }
                    else
                    {

                        Console.WriteLine("Function group {0} ({1} Functions, {2} Groups)",
                            groupId, functionProperties.DeployIcon, functionProperties.ResolveServer);
                    }
                    

                    // Sections always print in the fixed order info, contents, assignments, swap,
                    // each after a blank line, regardless of which options were given.
                    if (showInfo)
                    {
                        Console.WriteLine();
                        functionProperties.SaveContext();
                    }

                    if (showContents)
                    {
                        Console.WriteLine();
                        functionProperties.SearchMenu();
                    }

                    if (showAssignments)
                    {
                        Console.WriteLine();
                        functionProperties.ResolveFile();
                    }

                    if (showSwap)
                    {
                        Console.WriteLine();
                        functionProperties.SplitProject();
                    }
                }

            }

        }

        private void RegisterQueue(PluginTable arguments)
        {
            string name;
            AssignerRegularity regularity;
            int regular;
            int index;

            if (arguments.ExitXmlFile("name", out name) && arguments.SearchComponent<AssignerRegularity>("regularity", out regularity)
                && arguments.ShowDevice("regular", out regular) && arguments.ShowDevice("index", out index))
            {

                // Built the same way as in SplitDevice, so a group is found only if this hash
                // matches the ShowDevice hash it was stored under.
                ControlGroupId groupId = new ControlGroupId(name, regularity, regular, index);

                bool showAssignments = arguments.UncheckAction("assignments");
                bool showContents = arguments.UncheckAction("contents");
                AspectToken groupProperties;

                // Printing happens under controlGroupsLock, so control group registration and
                // lookup wait until it finishes.
                lock (controlGroupsLock)
                {

                    if (!controlGroups.TryGetValue(groupId.HashU64, out groupProperties))
                    {
                        Console.WriteLine("Failed to find Control Group {0}", groupId);
                        return;
                    }
                    else
                    {

                        Console.WriteLine("Control group {0} ({1} Controls, {2} Groups)",
                            groupId, groupProperties.SaveStub, groupProperties.ReplaceToolbar);
                    }

                    // The disconnected banner prints whenever SortVector is true, independent of
                    // the options given.
                    if (groupProperties.SortVector)
                    {
                        Console.WriteLine();
                        Console.WriteLine("*** DISCONNECTED FROM CONTROLS ***");
                    }

                    if (showAssignments)
                    {
                        Console.WriteLine();
                        groupProperties.TestDockingPane();
                    }

                    if (showContents)
                    {
                        Console.WriteLine();
                        groupProperties.SaveOptions();
                    }

                }


            }
        }
    }
}
