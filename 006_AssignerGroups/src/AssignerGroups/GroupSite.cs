/*
 * Keeps ControlGroups and FunctionGroups in two dictionaries keyed by the 64-bit hash of each
 * group's Id, each dictionary with its own lock, and offers assignment calls and console
 * diagnostics over them. Groups enter the dictionaries through AddControlGroup and
 * AddFunctionGroup. The id-taking Assign and AssignNoFunctions overloads resolve ids through the
 * Find methods, log an error and return on a miss, and then pass the resolved objects to the
 * ControlGroup. The constructor registers the ASSigner GROUP commands. Their handlers read the
 * same dictionaries under the same locks, so a long listing holds off adds and lookups of that
 * group kind until it ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Stores and distributes <see cref="ControlGroup"/>s and <see cref="FunctionGroup"/>s. 
    /// Implements CmdInterp commands for inspecting the stored groups.
    /// </summary>
    public class GroupManager : PRIRORA.UtilsLib.Singleton<GroupManager>
    {
        /// <summary>
        /// Set once by RegisterCommands to the GROUP command level; it is public, so other code can
        /// reach that level after construction.
        /// </summary>
        public CmdLevel GroupCmdLevel
        {
            get; private set;
        }


        /// <summary>
        /// Created in the constructor and never replaced, since the setter is private and this
        /// class assigns it only there.
        /// </summary>
        internal WindowContext GroupContentAssigner
        {
            get; private set;
        }


        /// <summary>
        /// Lookup here is by Id.HashU64 alone, so two different ids with the same hash share one
        /// slot, and the first one added keeps it.
        /// </summary>
        private readonly Dictionary<ulong, ControlGroup> controlGroupsByHash = new Dictionary<ulong, ControlGroup>();
        private readonly Dictionary<ulong, FunctionGroup> functionGroupsByHash = new Dictionary<ulong, FunctionGroup>();
        /// <summary>
        /// Control and function groups have separate locks, so work on one dictionary never waits
        /// on the other.
        /// </summary>
        private readonly object controlGroupsLock = new object();
        private readonly object functionGroupsLock = new object();


        public GroupManager()
        {
            GroupContentAssigner = new WindowContext();
            
            // Runs from the constructor, so the diagnostic commands exist as soon as an instance
            // does.
            RegisterCommands();
        }


        private static readonly PRIRORA.Severity.SeverityTraceSource ts = new PRIRORA.Severity.SeverityTraceSource("GroupManager", true);


        /// <summary>
        /// Adds a <see cref="FunctionGroup"/> to this <see cref="GroupSite"/>.
        /// </summary>
        public void AddFunctionGroup(FunctionGroup newFunctionGroup)
        {
            lock (functionGroupsLock)
            {
                try
                {
                    // Dictionary.Add throws ArgumentException on an existing key; that is caught
                    // below, so a duplicate or colliding group is logged and dropped while the
                    // stored group stays. A null argument fails with NullReferenceException at
                    // .Id, which is not caught.
                    functionGroupsByHash.Add(newFunctionGroup.Id.HashU64, newFunctionGroup);
                }
                catch (ArgumentException)
                {
                    ts.TraceEvent(TraceEventType.Error, 0, "Failed to store FunctionGroup {0} as it's already stored.  Duplicate group or hash collision.", newFunctionGroup.Id);
                }
            }
        }


        /// <summary>
        /// Adds a <see cref="ControlGroup"/> to this <see cref="GroupSite"/>.
        /// </summary>
        public void AddControlGroup(ControlGroup newControlGroup)
        {
            lock (controlGroupsLock)
            {
                try
                {
                    // Same duplicate handling as AddFunctionGroup: on an existing hash the new
                    // group is logged and discarded, and no exception reaches the caller.
                    controlGroupsByHash.Add(newControlGroup.Id.HashU64, newControlGroup);
                }
                catch (ArgumentException)
                {
                    ts.TraceEvent(TraceEventType.Error, 0, "Failed to store ControlGroup {0} as it's already stored.  Duplicate group or hash collision.", newControlGroup.Id);
                }
            }
        }


        #region Assignment Methods


        /// <summary>
        /// Returns null when no group is stored under groupid's hash. The match is by hash only;
        /// the found group's Id is not compared with groupid.
        /// </summary>
        public FunctionGroup FindFunctionGroup(PRIRORA.NetworkTypes.FunctionGroupId groupid)
        {
            FunctionGroup group = null;

            // The lock covers only the lookup; the returned group is used afterwards without it.
            lock (functionGroupsLock)
                functionGroupsByHash.TryGetValue(groupid.HashU64, out group);

            return group;
        }


        /// <summary>
        /// Returns null on a miss; like FindFunctionGroup, it matches on HashU64 alone and holds
        /// the lock only for the lookup.
        /// </summary>
        public ControlGroup FindControlGroup(PRIRORA.NetworkTypes.ControlGroupId groupid)
        {
            ControlGroup group = null;

            lock (controlGroupsLock)
                controlGroupsByHash.TryGetValue(groupid.HashU64, out group);

            return group;
        }


        public Dictionary<ulong, ControlGroup> GetControlGroupDictionary()
        {
            // Copies the dictionary under the lock, so the caller can enumerate it while other
            // threads add groups. The group objects are shared, not copied.
            lock (controlGroupsLock)
                return new Dictionary<ulong, ControlGroup>(controlGroupsByHash);
        }


        public Dictionary<ulong, FunctionGroup> GetFunctionGroupDictionary()
        {
            lock (functionGroupsLock)
                return new Dictionary<ulong, FunctionGroup>(functionGroupsByHash);
        }


        /// <summary>
        /// Assigns a ControlGroup to a FunctionGroup, replacing the ControlGroup's previous assignment.
        /// </summary>
        public void Assign(ControlGroup controlGroup, FunctionGroup functionGroup)
        {
            // Checking the switch first skips building the trace arguments when verbose tracing is
            // off.
            if (ts.Switch.ShouldTrace(TraceEventType.Verbose))
                ts.TraceEvent(TraceEventType.Verbose, 0, "Assigning {0} to {1}", functionGroup, controlGroup);

            // Runs without either dictionary lock. A null controlGroup throws here; functionGroup
            // is passed through as given.
            controlGroup.UpdateDisk(functionGroup);
        }


        /// <summary>
        /// Assigns a ControlGroup to a FunctionGroup, replacing the ControlGroup's previous assignment.
        /// </summary>
        public void Assign(PRIRORA.NetworkTypes.ControlGroupId controlGroup, FunctionGroup functionGroup)
        {
            var ssg = FindControlGroup(controlGroup);
            // A missing control group is reported only through the trace source; the caller gets
            // no return value or exception.
            if (ssg == null)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "Failed to find Control Group: {0}", controlGroup);
                return;
            }

            Assign(ssg, functionGroup);
        }


        /// <summary>
        /// Assigns a ControlGroup to a FunctionGroup, replacing the ControlGroup's previous assignment.
        /// </summary>
        public void Assign(ControlGroup controlGroup, PRIRORA.NetworkTypes.FunctionGroupId functionGroupId)
        {
            var fg = FindFunctionGroup(functionGroupId);
            // A missing function group is logged and ignored, the same way as a missing control
            // group in the overload above.
            if (fg == null)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "Failed to find Function Group: {0}", functionGroupId);
                return;
            }
            
            Assign(controlGroup, fg);
        }


        /// <summary>
        /// Assigns a ControlGroup to a FunctionGroup, replacing the ControlGroup's previous assignment.
        /// </summary>
        public void Assign(PRIRORA.NetworkTypes.ControlGroupId controlGroupId, PRIRORA.NetworkTypes.FunctionGroupId functionGroupId)
        {
            // The control group is resolved first, so when both ids are unknown only the
            // control-group error is logged.
            var scg = FindControlGroup(controlGroupId);
            if (scg == null)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "Failed to find Control Group: {0}", controlGroupId);
                return;
            }

            var fg = FindFunctionGroup(functionGroupId);
            if (fg == null)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "Failed to find Function Group: {0}", functionGroupId);
                return;
            }

            Assign(scg, fg);
        }


        /// <summary>
        /// Removes any assignment from the <see cref="ControlGroup"/>.
        /// </summary>
        public void AssignNoFunctions(ControlGroup nonFunctionCg)
        {
            // Unlike the Assign paths, this writes no verbose trace before calling into the
            // ControlGroup.
            nonFunctionCg.EditDrive();
        }


        /// <summary>
        /// Removes any assignment from the ControlGroup.
        /// </summary>
        public void AssignNoFunctions(PRIRORA.NetworkTypes.ControlGroupId nonFunctionCgid)
        {
            // Resolves the id the same way as the Assign overloads and returns after logging if
            // nothing is stored under that hash.
            var cg = FindControlGroup(nonFunctionCgid);
            if (cg == null)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "AssignNoFunctions failed to find Control Group: {0}", nonFunctionCgid);
                return;
            }

            AssignNoFunctions(cg);
        }


        #endregion


        #region CmdInterp


        public static readonly object GroupContentLock = new object();


        /// <summary>
        /// Defines the assigner group diagnostic commands.
        /// </summary>
        private void RegisterCommands()
        {
            #region groups
            // FindOrAddLevel reuses an existing ASSigner level if one is already registered, so
            // GROUP is attached beside other commands there.
            var groupCommands = Interp.Instance.FindOrAddLevel("ASSigner", null);
            {
                // The level is filled with its commands first and attached to ASSigner at the end
                // of this block.
                GroupCmdLevel = new CmdLevel("GROUP", "Assigner groups diagnostics");
                {
                    // The argument names given here ("name", "regularity", "regular", "index",
                    // "assignments", "contents", "swap", "info") are the keys the handler reads,
                    // so renaming one here needs the same change in ShowFunctionGroup.
                    GroupCmdLevel.AddCmd(new Cmd("FUNC", "<name> <regularity> <regular> <index> [a] [c] [s] [i] Show info on a FunctionGroup"
                        , ShowFunctionGroup
                        , new MandatoryArgument("name", "The name of the FunctionGroup")
                        , new MandatoryArgument("regularity", "The regularity of the FunctionGroup")
                        , new MandatoryArgument("regular", "The regularity of the FunctionGroup")
                        , new MandatoryArgument("index", "The regularity of the FunctionGroup")
                        , new SwitchArgument('a', "assignments", "Show the FunctionGroup's assignments")
                        , new SwitchArgument('c', "contents", "Show the FunctionGroup's contents")
                        , new SwitchArgument('s', "swap", "Show the FunctionGroup's swap points")
                        , new SwitchArgument('i', "info", "Show type-specific info for the FunctionGroup")
                        ));

                    // Shares the four id arguments with FUNC but takes only the assignments and
                    // contents switches.
                    GroupCmdLevel.AddCmd(new Cmd("CON", "<name> <regularity> <regular> <index> [a] [c] Show info on a ControlGroup"
                        , ShowControlGroup
                        , new MandatoryArgument("name", "The name of the ControlGroup")
                        , new MandatoryArgument("regularity", "The regularity of the ControlGroup")
                        , new MandatoryArgument("regular", "The regularity of the ControlGroup")
                        , new MandatoryArgument("index", "The regularity of the ControlGroup")
                        , new SwitchArgument('a', "assignments", "Show the ControlGroup's assignments")
                        , new SwitchArgument('c', "contents", "Show the ControlGroup's contents")
                        ));

                    // All four filters are optional SwitchValueArguments; here 'a' selects
                    // regularity, not assignments as it does in FUNC and CON.
                    GroupCmdLevel.AddCmd(new Cmd("LCGroups", "List LOCAL control groups (case sensitive)"
                        , ListControlGroups
                        , new SwitchValueArgument('n', "name", "Control name enclosed in single quotes")
                        , new SwitchValueArgument('a', "regularity", "Control AssignerRegularity")
                        , new SwitchValueArgument('r', "regular", "Control regular")
                        , new SwitchValueArgument('i', "index", "Control index")
                        ));

                    GroupCmdLevel.AddCmd(new Cmd("LFGroups", "List LOCAL function groups (case sensitive)"
                        , ListFunctionGroups
                        , new SwitchValueArgument('n', "name", "Function name enclosed in single quotes")
                        , new SwitchValueArgument('a', "regularity", "Function AssignerRegularity")
                        , new SwitchValueArgument('r', "regular", "Function regular")
                        , new SwitchValueArgument('i', "index", "Function index")
                        ));

                }
                groupCommands.AddCmd(GroupCmdLevel);
            }
            #endregion
        }

        /// <summary>
        /// Parses the arguments and retrieves information on a FunctionGroup.
        /// </summary>
        private void ShowFunctionGroup(UserArgumentValues arguments)
        {
            string name;
            AssignerRegularity regularity;
            int regular;
            int regularityIndex;


            // The short-circuit OR stops at the first argument that is missing or does not parse.
            // The handler then returns without printing.
            if (!arguments.GetValueForArgument("name", out name)
              || !arguments.GetEnumValueForArgument<PRIRORA.NetworkTypes.AssignerRegularity>("regularity", out regularity)
              || !arguments.GetInt32ValueForArgument("regular", out regular)
              || !arguments.GetInt32ValueForArgument("index", out regularityIndex))
            {
                return;
            }

            // The id is rebuilt from its four parts, so the lookup finds a group only if this id
            // yields the same HashU64 as the stored one.
            var fgid = new FunctionGroupId(name, regularity, regular, regularityIndex);
            var a = arguments.ArgumentIsPresent(@"assignments");
            var c = arguments.ArgumentIsPresent(@"contents");
            var s = arguments.ArgumentIsPresent(@"swap");
            var i = arguments.ArgumentIsPresent(@"info");

            FunctionGroup fg;

            // The dictionary is read directly rather than through FindFunctionGroup, so the lock
            // stays held while the group's details print. Adds and lookups of function groups wait
            // until this finishes.
            lock (functionGroupsLock)
            {
                if (!functionGroupsByHash.TryGetValue(fgid.HashU64, out fg))
                {
                    Console.WriteLine(@"Failed to find Function Group {0}", fgid);
                    return;
                }

                Console.WriteLine(@"Function group {0} ({1} Functions, {2} Groups)", fgid, fg.NumFunctions, fg.NumFunctionGroups);

                // Sections always print in the order info, contents, assignments, swap, whatever
                // order the switches were typed in, and each is preceded by a blank line.
                if (i)
                {
                    Console.WriteLine();

                    fg.ShowInfo();
                }

                if (c)
                {
                    Console.WriteLine();

                    // The contents switch maps to AllocateMemory, assignments to LoadTextFile and
                    // swap to AllocateToolbar; the "c", "a" and "s" names are tied to these calls
                    // only here.
                    fg.AllocateMemory();
                }

                if (a)
                {
                    Console.WriteLine();
                    
                    fg.LoadTextFile();
                }

                if (s)
                {
                    Console.WriteLine();

                    fg.AllocateToolbar();
                }
            }
        }



        /// <summary>
        /// Parses the arguments and retrieves information on a ControlGroup.
        /// </summary>
        private void ShowControlGroup(UserArgumentValues arguments)
        {
            string name;
            AssignerRegularity regularity;
            int regular;
            int regularityIndex;

            // Same argument validation as ShowFunctionGroup: any missing or unparseable id part
            // ends the command silently.
            if (!arguments.GetValueForArgument("name", out name)
             || !arguments.GetEnumValueForArgument<PRIRORA.NetworkTypes.AssignerRegularity>("regularity", out regularity)
             || !arguments.GetInt32ValueForArgument("regular", out regular)
             || !arguments.GetInt32ValueForArgument("index", out regularityIndex))
            {
                return;
            }

            var cgid = new ControlGroupId(name, regularity, regular, regularityIndex);
            var a = arguments.ArgumentIsPresent(@"assignments");
            var c = arguments.ArgumentIsPresent(@"contents");

            ControlGroup cg;

            // The lock is held for the whole printout, so AddControlGroup, FindControlGroup and
            // the id-based Assign calls block until it ends.
            lock (controlGroupsLock)
            {
                if (!controlGroupsByHash.TryGetValue(cgid.HashU64, out cg))
                {
                    Console.WriteLine(@"Failed to find Control Group {0}", cgid);
                    return;
                }

                Console.WriteLine(@"Control group {0} ({1} Controls, {2} Groups)", cgid, cg.NumControls, cg.NumControlGroups);

                // This banner prints whenever the flag is set, even when neither switch was given.
                if (cg.DisconnectedFromControls)
                {
                    Console.WriteLine();
                    Console.WriteLine(@"*** DISCONNECTED FROM CONTROLS ***");
                }

                if (c)
                {
                    Console.WriteLine();

                    // Contents maps to ChangeGroup and assignments to BatchBuildIcon, printed in
                    // that fixed order.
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
        private void ListControlGroups(UserArgumentValues arguments)
        {
            // Each filter the user supplies becomes one stage in this list, and a group must pass
            // every stage. For example, -n 'Pump' -r 2 keeps only groups whose name contains
            // "Pump" and whose Regular is 2.
            var fs = new List<Func<IEnumerable<ControlGroup>, IEnumerable<ControlGroup>>>();
            string nameFilter;
            PRIRORA.NetworkTypes.AssignerRegularity regularityFilter;
            int regularFilter;
            int indexFilter;

            if (arguments.GetValueForArgument("name", out nameFilter))
                fs.Add(groups => groups.Where(group => group.Id.Name.Contains(nameFilter)));

            if (arguments.GetEnumValueForArgument<PRIRORA.NetworkTypes.AssignerRegularity>("regularity", out regularityFilter))
                fs.Add(groups => groups.Where(group => group.Id.Regularity == regularityFilter));

            if (arguments.GetInt32ValueForArgument("regular", out regularFilter))
                fs.Add(groups => groups.Where(group => group.Id.Regular == regularFilter));

            if (arguments.GetInt32ValueForArgument("index", out indexFilter))
                fs.Add(groups => groups.Where(group => group.Id.Index == indexFilter));

            lock (controlGroupsLock)
            {
                Func<IEnumerable<ControlGroup>, IEnumerable<ControlGroup>> f = null;
                // Aggregate pipes the sequence through the stages in the order they were added;
                // with no filters f stays null and every stored group is listed.
                if (fs.Count > 0)
                    f = groups => fs.Aggregate(groups, (current, filter) => filter(current));

                // Dictionary value order is not sorted by this code, so listing order follows the
                // dictionary's enumeration.
                var controlGroups = controlGroupsByHash.Values.AsEnumerable();

                // ToArray materializes the result while the lock is held, so the printed set
                // cannot change during the listing.
                var filtered = f == null
                    ? controlGroups.ToArray()
                    : f(controlGroups).ToArray();

                // Printing also happens under the lock, so AddControlGroup calls wait until the
                // whole paged listing finishes.
                ResultOutput.PrintInBlocks(filtered, PrintControlGroup, 100);
            }
        }


        /// <summary>
        /// Prints the same summary line as the CON command header, preceded by a blank line.
        /// </summary>
        private static void PrintControlGroup(ControlGroup group)
        {
            Console.WriteLine();
            Console.WriteLine(@"Control group {0} ({1} Controls, {2} Groups)", group.Id, group.NumControls, group.NumControlGroups);
        }


        /// <summary>
        /// Applies filters to and writes information on visible FunctionGroups.
        /// </summary>
        private void ListFunctionGroups(UserArgumentValues arguments)
        {
            // Mirrors ListControlGroups: optional filters are chained, every supplied filter must
            // match, and the name filter is an ordinal substring test.
            var fs = new List<Func<IEnumerable<FunctionGroup>, IEnumerable<FunctionGroup>>>();
            string nameFilter;
            PRIRORA.NetworkTypes.AssignerRegularity regularityFilter;
            int regularFilter;
            int indexFilter;

            if (arguments.GetValueForArgument("name", out nameFilter))
                fs.Add(groups => groups.Where(group => group.Id.Name.Contains(nameFilter)));

            if (arguments.GetEnumValueForArgument<PRIRORA.NetworkTypes.AssignerRegularity>("regularity", out regularityFilter))
                fs.Add(groups => groups.Where(group => group.Id.Regularity == regularityFilter));

            if (arguments.GetInt32ValueForArgument("regular", out regularFilter))
                fs.Add(groups => groups.Where(group => group.Id.Regular == regularFilter));

            if (arguments.GetInt32ValueForArgument("index", out indexFilter))
                fs.Add(groups => groups.Where(group => group.Id.Index == indexFilter));

            // As in ListControlGroups, the filtered array is built and printed under the lock, so
            // AddFunctionGroup waits for the listing to finish.
            lock (functionGroupsLock)
            {

                Func<IEnumerable<FunctionGroup>, IEnumerable<FunctionGroup>> f = null;
                if (fs.Count > 0)
                    f = groups => fs.Aggregate(groups, (current, filter) => filter(current));

                var functionGroups = functionGroupsByHash.Values.AsEnumerable();

                var filtered = f == null
                    ? functionGroups.ToArray()
                    : f(functionGroups).ToArray();

                ResultOutput.PrintInBlocks(filtered, PrintFunctionGroup, 100);
            }
        }


        /// <summary>
        /// Uses the same summary format as the FUNC command header, with a blank line before each
        /// entry.
        /// </summary>
        private static void PrintFunctionGroup(FunctionGroup group)
        {
            Console.WriteLine();
            Console.WriteLine(@"Function group {0} ({1} Functions, {2} Groups)", group.Id, group.NumFunctions, group.NumFunctionGroups);
        }


        #endregion
    }
}
