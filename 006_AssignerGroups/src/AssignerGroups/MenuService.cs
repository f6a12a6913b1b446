/*
 * Keeps two registries of groups, control groups as RegistryTree and function groups as
 * MenuStream, each keyed by the HashU64 of the group's own id, and routes assignment requests
 * between them. Callers store groups with the two store methods. The id-based assign overloads
 * then resolve ids through the dictionaries and forward to the object overloads, which call
 * ProcessNetwork or SelectMenu on the control group. Each dictionary has its own lock, taken for
 * every add, lookup and diagnostic read. Construction also registers a GROUP command level under
 * the ASSigner level, whose four commands print one group or a filtered list to the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.AssignerGroups
{
    public class MenuService : Singleton<MenuService>
    {
        /// <summary>
        /// The command definitions and the handlers both look arguments up by these strings, so
        /// each pair stays in step.
        /// </summary>
        const string NameArg = "name";
        const string RegularityArg = "regularity";
        const string RegularArg = "regular";
        const string IndexArg = "index";

        /// <summary>
        /// Keyed by the 64-bit hash of the group's id rather than by the id itself, so two ids with
        /// equal hashes share one slot. The first group stored keeps that slot, and a lookup by
        /// either id returns it.
        /// </summary>
        readonly Dictionary<ulong, RegistryTree> controlGroups = new Dictionary<ulong, RegistryTree>();
        readonly Dictionary<ulong, MenuStream> functionGroups = new Dictionary<ulong, MenuStream>();

        /// <summary>
        /// Each dictionary is only touched under its own lock, so work on control groups can go
        /// ahead while function groups are being added or listed.
        /// </summary>
        private readonly object controlGroupsLock = new object();
        private readonly object functionGroupsLock = new object();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GroupManager", true);
        public static readonly object categoryEnabled = new object();

        /// <summary>
        /// Set only in RegisterCommands; holds the FUNC, CON, LCGroups and LFGroups commands.
        /// </summary>
        public SymbolScope GroupCmdLevel { get; private set; }
        internal LineSerializer GroupContentAssigner { get; private set; }

        /// <summary>
        /// Creates the LineSerializer first and then registers the diagnostic commands; both happen
        /// on every construction.
        /// </summary>
        public MenuService()
        {
            GroupContentAssigner = new LineSerializer();

            RegisterCommands();
        }

        /// <summary>
        /// Stores a function group under its CloneDevice hash. If that hash is already present,
        /// Dictionary.Add throws ArgumentException, which is caught and logged as an error; the
        /// group already stored stays and the new one is dropped.
        /// </summary>
        public void SplitBuilderAndTestStream(MenuStream funcGroup)
        {
            lock (functionGroupsLock)
            {
                try
                {
                    functionGroups.Add(funcGroup.CloneDevice.HashU64, funcGroup);
                }
                catch (ArgumentException)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to store FunctionGroup {0} as it's already stored.  Duplicate group or hash collision.", funcGroup.CloneDevice);
                }
            }
        }

        /// <summary>
        /// Control group counterpart of the store above, keyed by the DisconnectDialog hash, with
        /// the same handling of duplicates.
        /// </summary>
        public void EnableResourceAndTestStream(RegistryTree ctrlGroup)
        {
            lock (controlGroupsLock)
            {
                try
                {
                    controlGroups.Add(ctrlGroup.DisconnectDialog.HashU64, ctrlGroup);
                }
                catch (ArgumentException)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to store ControlGroup {0} as it's already stored.  Duplicate group or hash collision.", ctrlGroup.DisconnectDialog);
                }
            }
        }

        /// <summary>
        /// Only looks the function group up and returns null when no group with that id's hash is
        /// stored; nothing is removed. The lock covers just the read, so callers use the returned
        /// group without holding it.
        /// </summary>
        public MenuStream DeleteAssemblyAndTestStream(FunctionGroupId funcGroupID)
        {
            MenuStream funcGroup = null;

            lock (functionGroupsLock)
            {
                functionGroups.TryGetValue(funcGroupID.HashU64, out funcGroup);
            }

            return funcGroup;
        }

        /// <summary>
        /// Control group counterpart of the lookup above; returns the stored RegistryTree or null.
        /// </summary>
        public RegistryTree SelectDirectoryAndTestStream(ControlGroupId ctrlGroupID)
        {
            RegistryTree ctrlGroup = null;

            lock (controlGroupsLock)
            {
                controlGroups.TryGetValue(ctrlGroupID.HashU64, out ctrlGroup);
            }

            return ctrlGroup;
        }

        /// <summary>
        /// Every other assign overload ends here. The groups are used without a null check, and the
        /// id overloads only call in after both lookups succeeded.
        /// </summary>
        public void NavigateDomainAndTestStream(RegistryTree ctrlGroup, MenuStream funcGroup)
        {
            // The ShouldTrace guard skips the verbose call entirely unless Verbose tracing is on.
            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
                trace.TraceEvent(TraceEventType.Verbose, 0, "Assigning {0} to {1}", funcGroup, ctrlGroup);

            ctrlGroup.ProcessNetwork(funcGroup);
        }
        /// <summary>
        /// Resolves the control group id; on a miss it logs an error and assigns nothing.
        /// </summary>
        public void NavigateDomainAndTestStream(ControlGroupId ctrlGroupID, MenuStream funcGroup)
        {
            RegistryTree ctrlGroup = SelectDirectoryAndTestStream(ctrlGroupID);
            if (ctrlGroup == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to find Control Group: {0}", ctrlGroupID);
                return;
            }

            NavigateDomainAndTestStream(ctrlGroup, funcGroup);
        }
        /// <summary>
        /// Resolves the function group id; on a miss it logs an error and assigns nothing.
        /// </summary>
        public void NavigateDomainAndTestStream(RegistryTree ctrlGroup, FunctionGroupId funcGroupID)
        {
            MenuStream funcGroup = DeleteAssemblyAndTestStream(funcGroupID);
            if (funcGroup == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to find Function Group: {0}", funcGroupID);
                return;
            }

            NavigateDomainAndTestStream(ctrlGroup, funcGroup);
        }
        /// <summary>
        /// The control group is resolved before the function group, so when both are missing only
        /// the control group error is logged.
        /// </summary>
        public void NavigateDomainAndTestStream(ControlGroupId ctrlGroupID, FunctionGroupId funcGroupID)
        {
            RegistryTree ctrlGroup = SelectDirectoryAndTestStream(ctrlGroupID);
            if (ctrlGroup == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to find Control Group: {0}", ctrlGroupID);
                return;
            }

            MenuStream funcGroup = DeleteAssemblyAndTestStream(funcGroupID);
            if (funcGroup == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to find Function Group: {0}", funcGroupID);
                return;
            }

            NavigateDomainAndTestStream(ctrlGroup, funcGroup);
        }

        /// <summary>
        /// Calls SelectMenu on the given group directly; the id overload below resolves the id
        /// first and logs its own error on a miss.
        /// </summary>
        public void AllocateToolboxAndTestStream(RegistryTree ctrlGroup)
        {
            ctrlGroup.SelectMenu();
        }

        public void AllocateToolboxAndTestStream(ControlGroupId ctrlGroupID)
        {
            RegistryTree ctrlGroup = SelectDirectoryAndTestStream(ctrlGroupID);
            if (ctrlGroup == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AssignNoFunctions failed to find Control Group: {0}", ctrlGroupID);
                return;
            }

            AllocateToolboxAndTestStream(ctrlGroup);
        }

        /// <summary>
        /// Builds the command tree bottom-up: the four commands are added to GroupCmdLevel, and
        /// only then is GroupCmdLevel attached to the ASSigner level.
        /// </summary>
        void RegisterCommands()
        {
            // Fetches the parent ASSigner level from DriveSerializer's singleton; it is only used
            // in the last line of this method.
            SymbolScope assignerCmdLevel = Singleton<DriveSerializer>.Instance.NavigateReferenceAndTestStream("ASSigner", null);
            
            GroupCmdLevel = new SymbolScope("GROUP", "Assigner groups diagnostics");

            // FUNC and CON declare the four id parts as named components and the display choices
            // as single-letter flags. Their handlers need all four parts and read the flags by the
            // long names given here, such as assignments.
            GroupCmdLevel.HideMethod(new TeltanexScope(
                "FUNC",
                "<name> <regularity> <regular> <index> [a] [c] [s] [i] Show info on a FunctionGroup",
                new StoreSet(ShowFunctionGroup),
                new ComponentCollection(NameArg, "The name of the FunctionGroup"),
                new ComponentCollection(RegularityArg, "The regularity of the FunctionGroup"),
                new ComponentCollection(RegularArg, "The regularity of the FunctionGroup"),
                new ComponentCollection(IndexArg, "The regularity of the FunctionGroup"),
                new SelectionConverter('a', "assignments", "Show the FunctionGroup's assignments"),
                new SelectionConverter('c', "contents", "Show the FunctionGroup's contents"),
                new SelectionConverter('s', "swap", "Show the FunctionGroup's swap points"),
                new SelectionConverter('i', "info", "Show type-specific info for the FunctionGroup")
                ));

            GroupCmdLevel.HideMethod(new TeltanexScope(
                "CON",
                "<name> <regularity> <regular> <index> [a] [c] Show info on a ControlGroup",
                new StoreSet(ShowControlGroup),
                new ComponentCollection(NameArg, "The name of the ControlGroup"),
                new ComponentCollection(RegularityArg, "The regularity of the ControlGroup"),
                new ComponentCollection(RegularArg, "The regularity of the ControlGroup"),
                new ComponentCollection(IndexArg, "The regularity of the ControlGroup"),
                new SelectionConverter('a', "assignments", "Show the ControlGroup's assignments"),
                new SelectionConverter('c', "contents", "Show the ControlGroup's contents")
                ));

            // The list commands declare each id part as a lettered option. Their handlers test
            // each one on its own and filter only on those that are present.
            GroupCmdLevel.HideMethod(new TeltanexScope(
                "LCGroups",
                "List LOCAL control groups (case sensitive)",
                new StoreSet(ListControlGroups),
                new DockingPaneEventArgs('n', NameArg, "Control name enclosed in single quotes"),
                new DockingPaneEventArgs('a', RegularityArg, "Control AssignerRegularity"),
                new DockingPaneEventArgs('r', RegularArg, "Control regular"),
                new DockingPaneEventArgs('i', IndexArg, "Control index")
                ));

            GroupCmdLevel.HideMethod(new TeltanexScope(
                "LFGroups",
                "List LOCAL function groups (case sensitive)",
                new StoreSet(ListFunctionGroups),
                new DockingPaneEventArgs('n', NameArg, "Function name enclosed in single quotes"),
                new DockingPaneEventArgs('a', RegularityArg, "Function AssignerRegularity"),
                new DockingPaneEventArgs('r', RegularArg, "Function regular"),
                new DockingPaneEventArgs('i', IndexArg, "Function index")
                ));

            assignerCmdLevel.HideMethod(GroupCmdLevel);
        }

        /// <summary>
        /// Rebuilds a FunctionGroupId from the four parts and prints that group. If any part can't
        /// be read, the handler returns before any lookup. Because of the ||, index is not read
        /// when regular fails.
        /// </summary>
        void ShowFunctionGroup(IconDesigner present)
        {
            string name;
            AssignerRegularity regularity;
            int regular, index;

            if (!present.QuoteOptions(NameArg, out name))
                return;

            if (!present.NavigateSolution(RegularityArg, out regularity))
                return;

            if (!present.DisconnectDialog(RegularArg, out regular) || !present.DisconnectDialog(IndexArg, out index))
                return;

            FunctionGroupId funcGroupID = new FunctionGroupId(name, regularity, regular, index);

            // Flags are read by the long names registered with SelectionConverter. The sections
            // print in the fixed order info, contents, assignments, swap.
            bool assigns = present.LoadControl("assignments");
            bool cont = present.LoadControl("contents");
            bool swap = present.LoadControl("swap");
            bool info = present.LoadControl("info");

            // The lock is held while printing, so the dictionary can't change during output. A
            // missing group gets a console message and the handler leaves without reading any
            // group.
            lock (functionGroupsLock)
            {
                MenuStream funcGroup;
                if (!functionGroups.TryGetValue(funcGroupID.HashU64, out funcGroup))
                {
                    Console.WriteLine("Failed to find Function Group {0}", funcGroupID);
                    return;
                }

                Console.WriteLine("Function group {0} ({1} Functions, {2} Groups)", funcGroupID, funcGroup.ExtractQueue, funcGroup.CloneServer);

                if (info)
                {
                    Console.WriteLine();
                    funcGroup.ReduceFile();
                }

                if (cont)
                {
                    Console.WriteLine();
                    funcGroup.RebuildConfig();
                }

                if (assigns)
                {
                    Console.WriteLine();
                    funcGroup.DetachBitmap();
                }

                if (swap)
                {
                    Console.WriteLine();
                    funcGroup.DisconnectSymbol();
                }
            }
        }

        /// <summary>
        /// Control group version of ShowFunctionGroup: it needs the same four parts and reads only
        /// the assignments and contents flags.
        /// </summary>
        void ShowControlGroup(IconDesigner present)
        {
            string name;
            AssignerRegularity regularity;
            int regular, index;

            if (!present.QuoteOptions(NameArg, out name))
                return;

            if (!present.NavigateSolution(RegularityArg, out regularity))
                return;

            if (!present.DisconnectDialog(RegularArg, out regular) || !present.DisconnectDialog(IndexArg, out index))
                return;

            ControlGroupId ctrlGroupID = new ControlGroupId(name, regularity, regular, index);

            bool assigns = present.LoadControl("assignments");
            bool cont = present.LoadControl("contents");

            lock (controlGroupsLock)
            {
                RegistryTree ctrlGroup;
                if (!controlGroups.TryGetValue(ctrlGroupID.HashU64, out ctrlGroup))
                {
                    Console.WriteLine("Failed to find Control Group {0}", ctrlGroupID);
                    return;
                }

                Console.WriteLine("Control group {0} ({1} Controls, {2} Groups)", ctrlGroupID, ctrlGroup.SortForm, ctrlGroup.LoadWindow);

                // The disconnected banner follows the header whenever QuoteSymbol is set,
                // whichever flags were given.
                if (ctrlGroup.QuoteSymbol)
                {
                    Console.WriteLine();
                    Console.WriteLine("*** DISCONNECTED FROM CONTROLS ***");
                }

                // Contents print before assignments.
                if (cont)
                {
                    Console.WriteLine();
                    ctrlGroup.ListMemory();
                }

                if (assigns)
                {
                    Console.WriteLine();
                    ctrlGroup.AttachConfig();
                }
            }
        }

        /// <summary>
        /// Lists the control groups that match every option given. Each option present adds one
        /// Where stage, and when no option is present all groups are listed.
        /// </summary>
        void ListControlGroups(IconDesigner present)
        {
            var filters = new List<Func<IEnumerable<RegistryTree>, IEnumerable<RegistryTree>>>();

            string name;
            AssignerRegularity regularity;
            int regular, index;

            // The name filter is a case-sensitive substring test, so the name Pump matches a group
            // named MainPump but not mainpump. The other three parts must be exactly equal.
            if (present.QuoteOptions(NameArg, out name)) filters.Add(groups => groups.Where(g => g.DisconnectDialog.Name.Contains(name)));
            if (present.NavigateSolution(RegularityArg, out regularity)) filters.Add(groups => groups.Where(g => g.DisconnectDialog.Regularity == regularity));
            if (present.DisconnectDialog(RegularArg, out regular)) filters.Add(groups => groups.Where(g => g.DisconnectDialog.Regular == regular));
            if (present.DisconnectDialog(IndexArg, out index)) filters.Add(groups => groups.Where(g => g.DisconnectDialog.Index == index));

            lock (controlGroupsLock)
            {
                // Aggregate passes each filter's output into the next, so all filters must hold:
                // with a name and index 2 given, a group passes only if both match. ToArray runs
                // the query inside the lock, so the printed array is a snapshot.
                var matching = filters.Count > 0 ? filters.Aggregate(controlGroups.Values.AsEnumerable(), (groups, filter) => filter(groups)).ToArray() : controlGroups.Values.ToArray();

                // QueueDesigner.TestStream receives the snapshot and the method that prints each
                // entry, and runs while the lock is still held.
                QueueDesigner.TestStream(matching, PrintControlGroup, 100);
            }
        }

        /// <summary>
        /// Static printer for one listed group. It reads the id from the group itself and uses the
        /// same header format as CON, with a blank line before each entry.
        /// </summary>
        static void PrintControlGroup(RegistryTree ctrlGroup)
        {
            Console.WriteLine();
            Console.WriteLine("Control group {0} ({1} Controls, {2} Groups)", ctrlGroup.DisconnectDialog, ctrlGroup.SortForm, ctrlGroup.LoadWindow);
        }

        /// <summary>
        /// Function group counterpart of ListControlGroups; it filters on the parts of CloneDevice.
        /// </summary>
        void ListFunctionGroups(IconDesigner present)
        {
            var filters = new List<Func<IEnumerable<MenuStream>, IEnumerable<MenuStream>>>();

            string name;
            AssignerRegularity regularity;
            int regular, index;

            // Same filter rules as the control group list: a case-sensitive substring for the name
            // and equality for the rest.
            if (present.QuoteOptions(NameArg, out name)) filters.Add(groups => groups.Where(g => g.CloneDevice.Name.Contains(name)));
            if (present.NavigateSolution(RegularityArg, out regularity)) filters.Add(groups => groups.Where(g => g.CloneDevice.Regularity == regularity));
            if (present.DisconnectDialog(RegularArg, out regular)) filters.Add(groups => groups.Where(g => g.CloneDevice.Regular == regular));
            if (present.DisconnectDialog(IndexArg, out index)) filters.Add(groups => groups.Where(g => g.CloneDevice.Index == index));

            lock (functionGroupsLock)
            {
                // Same AND chaining and snapshot as the control group list, built under the
                // function group lock.
                var matching = filters.Count > 0 ? filters.Aggregate(functionGroups.Values.AsEnumerable(), (groups, filter) => filter(groups)).ToArray() : functionGroups.Values.ToArray();
                
                QueueDesigner.TestStream(matching, PrintFunctionGroup, 100);
            }
        }

        /// <summary>
        /// Prints a function group header in the same format as FUNC, with a leading blank line
        /// that separates entries.
        /// </summary>
        static void PrintFunctionGroup(MenuStream funcGroup)
        {
            Console.WriteLine();
            Console.WriteLine("Function group {0} ({1} Functions, {2} Groups)", funcGroup.CloneDevice, funcGroup.ExtractQueue, funcGroup.CloneServer);
        }
    }
}
