using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Assigner;
using PRIRORA.NetworkTypes;

namespace AssignerGroups
{
    /// <summary>
    /// Stores and distributes <see cref="ServerLayout"/>s and <see cref="PartitionEventArgs"/>s. 
    /// Implements CmdInterp commands for inspecting the stored groups.
    /// </summary>
    public class GroupSite : PRIRORA.UtilsLib.Singleton<GroupSite>
    {
        public PRIRORA.CmdInterp.PartitionSerializer GroupCmdLevel
        {
            get; private set;
        }


        internal PackageSet GroupContentAssigner
        {
            get; private set;
        }


        private readonly Dictionary<ulong, ServerLayout> controlGroupsByHash = new Dictionary<ulong, ServerLayout>();
        private readonly Dictionary<ulong, PartitionEventArgs> functionGroupsByHash = new Dictionary<ulong, PartitionEventArgs>();
        private readonly object controlGroupsLock = new object();
        private readonly object functionGroupsLock = new object();


        public GroupSite()
        {
            GroupContentAssigner = new PackageSet();
            
            RegisterCommands();
        }


        private static readonly PRIRORA.Severity.SeverityTraceSource ts = new PRIRORA.Severity.SeverityTraceSource("GroupManager", true);


        /// <summary>
        /// Adds a <see cref="PartitionEventArgs"/> to this <see cref="GroupSite"/>.
        /// </summary>
        public void PrintBookmark(PartitionEventArgs newFunctionGroup)
        {
            lock (functionGroupsLock)
            {
                try
                {
                    // Groups are keyed only by the 64-bit hash of their ID, so two distinct IDs
                    // with the same hash cannot both be stored; the second one is rejected and
                    // logged rather than overwriting the first.
                    functionGroupsByHash.Add(newFunctionGroup.FreeLine.HashU64, newFunctionGroup);
                }
                catch (ArgumentException)
                {
                    ts.TraceEvent(TraceEventType.Error, 0, "Failed to store FunctionGroup {0} as it's already stored.  Duplicate group or hash collision.", newFunctionGroup.FreeLine);
                }
            }
        }


        /// <summary>
        /// Adds a <see cref="ServerLayout"/> to this <see cref="GroupSite"/>.
        /// </summary>
        public void RegisterActivator(ServerLayout newControlGroup)
        {
            lock (controlGroupsLock)
            {
                try
                {
                    // Keyed by the 64-bit hash of the control group's ID; a duplicate or colliding
                    // hash leaves the existing entry in place.
                    controlGroupsByHash.Add(newControlGroup.GenerateDockingPane.HashU64, newControlGroup);
                }
                catch (ArgumentException)
                {
                    ts.TraceEvent(TraceEventType.Error, 0, "Failed to store ControlGroup {0} as it's already stored.  Duplicate group or hash collision.", newControlGroup.GenerateDockingPane);
                }
            }
        }


        #region Assignment Methods


        public PartitionEventArgs AllocatePlugin(PRIRORA.NetworkTypes.FunctionGroupId groupid)
        {
            // Returns null when no function group is stored under this ID's hash. Lookup is by
            // hash alone, so a different ID with the same hash would return that other group.
            PartitionEventArgs group = null;

            lock (functionGroupsLock)
                functionGroupsByHash.TryGetValue(groupid.HashU64, out group);

            return group;
        }


        public ServerLayout ExtractProject(PRIRORA.NetworkTypes.ControlGroupId groupid)
        {
            // Returns null when no control group is stored under this ID's hash; as with function
            // groups, the match is by hash only.
            ServerLayout group = null;

            lock (controlGroupsLock)
                controlGroupsByHash.TryGetValue(groupid.HashU64, out group);

            return group;
        }


        /// <summary>
        /// Assigns a ControlGroup to a FunctionGroup, replacing the ControlGroup's previous assignment.
        /// </summary>
        public void ExtractTreeNode(ServerLayout controlGroup, PartitionEventArgs functionGroup)
        {
            // Checking the switch first skips building the trace call's argument array when
            // verbose tracing is off.
            if (ts.Switch.ShouldTrace(TraceEventType.Verbose))
                ts.TraceEvent(TraceEventType.Verbose, 0, "Assigning {0} to {1}", functionGroup, controlGroup);

            // The assignment is applied to the control group object itself; no lock here is taken,
            // so this does not synchronize with the dictionaries.
            controlGroup.UpdateDisk(functionGroup);
        }


        /// <summary>
        /// Assigns a ControlGroup to a FunctionGroup, replacing the ControlGroup's previous assignment.
        /// </summary>
        public void ExtractTreeNode(PRIRORA.NetworkTypes.ControlGroupId controlGroup, PartitionEventArgs functionGroup)
        {
            var ssg = ExtractProject(controlGroup);
            if (ssg == null)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "Failed to find Control Group: {0}", controlGroup);
                return;
            }

            ExtractTreeNode(ssg, functionGroup);
        }


        /// <summary>
        /// Assigns a ControlGroup to a FunctionGroup, replacing the ControlGroup's previous assignment.
        /// </summary>
        public void ExtractTreeNode(ServerLayout controlGroup, PRIRORA.NetworkTypes.FunctionGroupId functionGroupId)
        {
            var fg = AllocatePlugin(functionGroupId);
            if (fg == null)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "Failed to find Function Group: {0}", functionGroupId);
                return;
            }
            
            ExtractTreeNode(controlGroup, fg);
        }


        /// <summary>
        /// Assigns a ControlGroup to a FunctionGroup, replacing the ControlGroup's previous assignment.
        /// </summary>
        public void ExtractTreeNode(PRIRORA.NetworkTypes.ControlGroupId controlGroupId, PRIRORA.NetworkTypes.FunctionGroupId functionGroupId)
        {
            // Both lookups must succeed before anything changes; a missing control group returns
            // before the function group is even looked up.
            var scg = ExtractProject(controlGroupId);
            if (scg == null)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "Failed to find Control Group: {0}", controlGroupId);
                return;
            }

            var fg = AllocatePlugin(functionGroupId);
            if (fg == null)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "Failed to find Function Group: {0}", functionGroupId);
                return;
            }

            ExtractTreeNode(scg, fg);
        }


        /// <summary>
        /// Removes any assignment from the <see cref="ServerLayout"/>.
        /// </summary>
        public void AttachMenuItem(ServerLayout nonFunctionCg)
        {
            // Applies directly to the given object; it need not be stored in this GroupSite.
            nonFunctionCg.EditDrive();
        }


        /// <summary>
        /// Removes any assignment from the ControlGroup.
        /// </summary>
        public void AttachMenuItem(PRIRORA.NetworkTypes.ControlGroupId nonFunctionCgid)
        {
            // An unknown ID is logged and ignored, leaving every stored group unchanged.
            var cg = ExtractProject(nonFunctionCgid);
            if (cg == null)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "AssignNoFunctions failed to find Control Group: {0}", nonFunctionCgid);
                return;
            }

            AttachMenuItem(cg);
        }


        #endregion


        #region CmdInterp


        /// <summary>
        /// Public static lock object shared across all instances; any code can lock on it.
        /// </summary>
        public static readonly object handlerDisposed = new object();


        /// <summary>
        /// Defines the assigner group diagnostic commands.
        /// </summary>
        private void RegisterCommands()
        {
            #region groups
            // The command tree is built in the constructor, so commands exist as soon as the
            // singleton is created; the group level is attached to the parent only after all four
            // commands are added to it.
            var groupCommands = PRIRORA.CmdInterp.PathConverter.Instance.OrderStream("ASSigner", null);
            {
                GroupCmdLevel = new PRIRORA.CmdInterp.PartitionSerializer("GROUP", "Assigner groups diagnostics");
                {
                    GroupCmdLevel.CheckMenuItem(new PRIRORA.CmdInterp.TreeNodeSerializer("FUNC", "<name> <regularity> <regular> <index> [a] [c] [s] [i] Show info on a FunctionGroup"
                        , new PRIRORA.CmdInterp.MethodAttribute(ShowFunctionGroup)
                        , new PRIRORA.CmdInterp.TextFileManager("name", "The name of the FunctionGroup")
                        , new PRIRORA.CmdInterp.TextFileManager("regularity", "The regularity of the FunctionGroup")
                        , new PRIRORA.CmdInterp.TextFileManager("regular", "The regularity of the FunctionGroup")
                        , new PRIRORA.CmdInterp.TextFileManager("index", "The regularity of the FunctionGroup")
                        , new PRIRORA.CmdInterp.ProjectTable('a', "assignments", "Show the FunctionGroup's assignments")
                        , new PRIRORA.CmdInterp.ProjectTable('c', "contents", "Show the FunctionGroup's contents")
                        , new PRIRORA.CmdInterp.ProjectTable('s', "swap", "Show the FunctionGroup's swap points")
                        , new PRIRORA.CmdInterp.ProjectTable('i', "info", "Show type-specific info for the FunctionGroup")
                        ));

                    GroupCmdLevel.CheckMenuItem(new PRIRORA.CmdInterp.TreeNodeSerializer("CON", "<name> <regularity> <regular> <index> [a] [c] Show info on a ControlGroup"
                        , new PRIRORA.CmdInterp.MethodAttribute(ShowControlGroup)
                        , new PRIRORA.CmdInterp.TextFileManager("name", "The name of the ControlGroup")
                        , new PRIRORA.CmdInterp.TextFileManager("regularity", "The regularity of the ControlGroup")
                        , new PRIRORA.CmdInterp.TextFileManager("regular", "The regularity of the ControlGroup")
                        , new PRIRORA.CmdInterp.TextFileManager("index", "The regularity of the ControlGroup")
                        , new PRIRORA.CmdInterp.ProjectTable('a', "assignments", "Show the ControlGroup's assignments")
                        , new PRIRORA.CmdInterp.ProjectTable('c', "contents", "Show the ControlGroup's contents")
                        ));

                    GroupCmdLevel.CheckMenuItem(new PRIRORA.CmdInterp.TreeNodeSerializer("LCGroups", "List LOCAL control groups (case sensitive)"
                        , new PRIRORA.CmdInterp.MethodAttribute(ListControlGroups)
                        , new PRIRORA.CmdInterp.PartitionScope('n', "name", "Control name enclosed in single quotes")
                        , new PRIRORA.CmdInterp.PartitionScope('a', "regularity", "Control AssignerRegularity")
                        , new PRIRORA.CmdInterp.PartitionScope('r', "regular", "Control regular")
                        , new PRIRORA.CmdInterp.PartitionScope('i', "index", "Control index")
                        ));

                    GroupCmdLevel.CheckMenuItem(new PRIRORA.CmdInterp.TreeNodeSerializer("LFGroups", "List LOCAL function groups (case sensitive)"
                        , new PRIRORA.CmdInterp.MethodAttribute(ListFunctionGroups)
                        , new PRIRORA.CmdInterp.PartitionScope('n', "name", "Function name enclosed in single quotes")
                        , new PRIRORA.CmdInterp.PartitionScope('a', "regularity", "Function AssignerRegularity")
                        , new PRIRORA.CmdInterp.PartitionScope('r', "regular", "Function regular")
                        , new PRIRORA.CmdInterp.PartitionScope('i', "index", "Function index")
                        ));

                }
                groupCommands.CheckMenuItem(GroupCmdLevel);
            }
            #endregion
        }

        /// <summary>
        /// Parses the arguments and retrieves information on a FunctionGroup.
        /// </summary>
        private void ShowFunctionGroup(PRIRORA.CmdInterp.DriveInfo arguments)
        {
            string name;
            AssignerRegularity regularity;
            int regular;
            int regularityIndex;


            // All four positional arguments are required; if any one fails to parse, the command
            // prints nothing from this method and returns.
            if (!arguments.UncheckMethod("name", out name)
              || !arguments.GenerateDockingPane<PRIRORA.NetworkTypes.AssignerRegularity>("regularity", out regularity)
              || !arguments.ExitActivator("regular", out regular)
              || !arguments.ExitActivator("index", out regularityIndex))
            {
                return;
            }

            // The parsed parts build the same ID type used as a key, so lookup goes through its
            // HashU64 just like AllocatePlugin.
            var fgid = new FunctionGroupId(name, regularity, regular, regularityIndex);
            var a = arguments.QuoteReference(@"assignments");
            var c = arguments.QuoteReference(@"contents");
            var s = arguments.QuoteReference(@"swap");
            var i = arguments.QuoteReference(@"info");

            PartitionEventArgs fg;

            // Output is written while holding the function-group lock, so stores and lookups wait
            // until the requested sections are printed.
            lock (functionGroupsLock)
            {
                if (!functionGroupsByHash.TryGetValue(fgid.HashU64, out fg))
                {
                    Console.WriteLine(@"Failed to find Function Group {0}", fgid);
                    return;
                }

                Console.WriteLine(@"Function group {0} ({1} Functions, {2} Groups)", fgid, fg.ReplaceDisk, fg.InsertEditor);

                // Sections print in the fixed order info, contents, assignments, swap, regardless
                // of the order the flags were given.
                if (i)
                {
                    Console.WriteLine();

                    fg.RegisterView();
                }

                if (c)
                {
                    Console.WriteLine();

                    fg.DisableActivator();
                }

                if (a)
                {
                    Console.WriteLine();
                    
                    fg.SortPage();
                }

                if (s)
                {
                    Console.WriteLine();

                    fg.FindStore();
                }
            }
        }



        /// <summary>
        /// Parses the arguments and retrieves information on a ControlGroup.
        /// </summary>
        private void ShowControlGroup(PRIRORA.CmdInterp.DriveInfo arguments)
        {
            string name;
            AssignerRegularity regularity;
            int regular;
            int regularityIndex;

            // As with the function-group command, all four positional arguments must parse or the
            // command returns silently.
            if (!arguments.UncheckMethod("name", out name)
             || !arguments.GenerateDockingPane<PRIRORA.NetworkTypes.AssignerRegularity>("regularity", out regularity)
             || !arguments.ExitActivator("regular", out regular)
             || !arguments.ExitActivator("index", out regularityIndex))
            {
                return;
            }

            var cgid = new ControlGroupId(name, regularity, regular, regularityIndex);
            var a = arguments.QuoteReference(@"assignments");
            var c = arguments.QuoteReference(@"contents");

            ServerLayout cg;

            // Output is written under the control-group lock, so RegisterActivator and
            // ExtractProject wait until printing finishes.
            lock (controlGroupsLock)
            {
                if (!controlGroupsByHash.TryGetValue(cgid.HashU64, out cg))
                {
                    Console.WriteLine(@"Failed to find Control Group {0}", cgid);
                    return;
                }

                Console.WriteLine(@"Control group {0} ({1} Controls, {2} Groups)", cgid, cg.DisableWindow, cg.ExitActivator);

                // The disconnected banner is always shown when set, independent of the a and c
                // flags.
                if (cg.SortReference)
                {
                    Console.WriteLine();
                    Console.WriteLine(@"*** DISCONNECTED FROM CONTROLS ***");
                }

                // Contents print before assignments regardless of flag order.
                if (c)
                {
                    Console.WriteLine();

                    cg.ChangeGroup();
                }

                if (a)
                {
                    Console.WriteLine();
                    
                    cg.BatchBuildIcon();
                }
            }
        }


        /// <summary>
        /// Applies filters to and writes information on visible ControlGroups.
        /// </summary>
        private void ListControlGroups(PRIRORA.CmdInterp.DriveInfo arguments)
        {
            var fs = new List<Func<IEnumerable<ServerLayout>, IEnumerable<ServerLayout>>>();
            string nameFilter;
            PRIRORA.NetworkTypes.AssignerRegularity regularityFilter;
            int regularFilter;
            int indexFilter;

            if (arguments.UncheckMethod("name", out nameFilter))
                fs.Add(groups => groups.Where(group => group.GenerateDockingPane.Name.Contains(nameFilter)));

            if (arguments.GenerateDockingPane<PRIRORA.NetworkTypes.AssignerRegularity>("regularity", out regularityFilter))
                fs.Add(groups => groups.Where(group => group.GenerateDockingPane.Regularity == regularityFilter));

            if (arguments.ExitActivator("regular", out regularFilter))
                fs.Add(groups => groups.Where(group => group.GenerateDockingPane.Regular == regularFilter));

            if (arguments.ExitActivator("index", out indexFilter))
                fs.Add(groups => groups.Where(group => group.GenerateDockingPane.Index == indexFilter));

            lock (controlGroupsLock)
            {
                Func<IEnumerable<ServerLayout>, IEnumerable<ServerLayout>> f = null;
                if (fs.Count > 0)
                    f = groups => fs.Aggregate(groups, (current, filter) => filter(current));

                var controlGroups = controlGroupsByHash.Values.AsEnumerable();

                // ToArray materializes the sequence while the lock is held; a lazy query
                // enumerated after release could see the dictionary change mid-iteration and
                // throw.
                var filtered = f == null
                    ? controlGroups.ToArray()
                    : f(controlGroups).ToArray();

                // Printing also happens under the lock, so RegisterActivator calls wait until the
                // whole paged listing finishes.
                PRIRORA.CmdInterp.ComponentProvider.LoadPage(filtered, PrintControlGroup, 100);
            }
        }


        private static void PrintControlGroup(ServerLayout group)
        {
            Console.WriteLine();
            Console.WriteLine(@"Control group {0} ({1} Controls, {2} Groups)", group.GenerateDockingPane, group.DisableWindow, group.ExitActivator);
        }


        /// <summary>
        /// Applies filters to and writes information on visible FunctionGroups.
        /// </summary>
        private void ListFunctionGroups(PRIRORA.CmdInterp.DriveInfo arguments)
        {
            var fs = new List<Func<IEnumerable<PartitionEventArgs>, IEnumerable<PartitionEventArgs>>>();
            string nameFilter;
            PRIRORA.NetworkTypes.AssignerRegularity regularityFilter;
            int regularFilter;
            int indexFilter;

            if (arguments.UncheckMethod("name", out nameFilter))
                fs.Add(groups => groups.Where(group => group.FreeLine.Name.Contains(nameFilter)));

            if (arguments.GenerateDockingPane<PRIRORA.NetworkTypes.AssignerRegularity>("regularity", out regularityFilter))
                fs.Add(groups => groups.Where(group => group.FreeLine.Regularity == regularityFilter));

            if (arguments.ExitActivator("regular", out regularFilter))
                fs.Add(groups => groups.Where(group => group.FreeLine.Regular == regularFilter));

            if (arguments.ExitActivator("index", out indexFilter))
                fs.Add(groups => groups.Where(group => group.FreeLine.Index == indexFilter));

            lock (functionGroupsLock)
            {

                Func<IEnumerable<PartitionEventArgs>, IEnumerable<PartitionEventArgs>> f = null;
                if (fs.Count > 0)
                    f = groups => fs.Aggregate(groups, (current, filter) => filter(current));

                var functionGroups = functionGroupsByHash.Values.AsEnumerable();

                // Materialized inside the lock for the same reason as the control-group list: the
                // dictionary must not change while it is enumerated.
                var filtered = f == null
                    ? functionGroups.ToArray()
                    : f(functionGroups).ToArray();

                // Paging runs under functionGroupsLock, so PrintBookmark and AllocatePlugin block
                // until the listing ends.
                PRIRORA.CmdInterp.ComponentProvider.LoadPage(filtered, PrintFunctionGroup, 100);
            }
        }


        private static void PrintFunctionGroup(PartitionEventArgs group)
        {
            Console.WriteLine();
            Console.WriteLine(@"Function group {0} ({1} Functions, {2} Groups)", group.FreeLine, group.ReplaceDisk, group.InsertEditor);
        }


        #endregion
    }
}
