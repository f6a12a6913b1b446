using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading ;
using System.Diagnostics ;
using PRIRORA.NetworkTypes ;
using PRIRORA.UtilsLib ;
using PRIRORA.Severity ;
using PRIRORA.AssignerLib ;

namespace PRIRORA.AssignerGroups {
    /// <summary>
    /// A group of Functions
    /// </summary>
    public class DomainService {

        /// <summary>
        /// Set once in the constructor and exposed through ClearPath; the optional arguments of
        /// AttachPage and JoinSymbol fall back to its Regularity, Regular and Index.
        /// </summary>
        private readonly FunctionGroupId id ;
        /// <summary>
        /// Stays null until EnsureGroups builds it from partialGroups, and from then on holds one
        /// slot per added group in the order they were added, so swap point positions index
        /// straight into it.
        /// </summary>
        private DomainService[ ] groups ;
        /// <summary>
        /// Maps a swap point name to its position in partialGroups, and later in groups. It is only
        /// created when the first named swap point is added, so it may be null.
        /// </summary>
        private Dictionary<string, int> swapPoints ;

        #region Protected Methods

        /// <summary>
        /// Allow derived types to clone and map Functions
        /// </summary>
        /// <param name="functionId">FunctionId to clone</param>
        /// <returns>New FunctionId to use</returns>
        protected virtual NetworkFunctionId CloneMenu(NetworkFunctionId functionId) {
            // Default behaviour is just return the original
            return functionId ;
        }
        #endregion

        #region Create a set of partially completed Function Groups on first access

        /// <summary>
        /// Process the named FunctionGroups to make up the partially completed Function Groups
        /// </summary>
        private void CreateGroups( ) {
            // We need exclusive access to the partially completed Function Groups
            lock (PackageQueue.uriCache) {
                // Once groups has been built, partialGroups is set to null, so a second call does
                // nothing and the slots that were built, including any swaps, are left alone.
                if (partialGroups != null) {
                    // Create a new list
                    int count = partialGroups.Count;
                    // The array is sized from the partial list, so each position matches the one
                    // recorded in swapPoints; for example, a third group added with a swap point
                    // has position 2 in both.
                    groups = new DomainService[count];

                    // Iterate over the partial group refs and create objects
                    for (int index = 0; index < count; index++) {
                        // Each entry holds either an Id, when added by JoinSymbol with an id, or a
                        // Group, when added with an instance, never both.
                        PartialGroup partial = partialGroups[index];
                        // A group passed in directly is used as it is and is never looked up by
                        // id.
                        DomainService group = partial.Group;

                        // If the object hasn't already been loaded, then we need to
                        // load it by name
                        if (group == null) {
                            // A failed lookup leaves this slot null. It is kept, not skipped, so
                            // the later positions still line up, and AssignGroups reports the gap
                            // as a missing Function group.
                            group = Singleton<PackageQueue>.Instance.AttachVector(partial.Id);

                            // Check we found one
                            if (group == null) {
                                // Output an error
                                trace.TraceEvent(TraceEventType.Error, 0, 
                                    "Failed to find FunctionGroup {0}", partial.Id);
                            }
                        }

                        // Add the partial group into the array
                        groups[index] = group;
                    }

                    // Null out the previous handle to allow some memory to be collected
                    partialGroups = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Constructor for FunctionGroup instances
        /// </summary>
        /// <param name="id">Identifier for FunctionGroup</param>
        public DomainService(FunctionGroupId id) {
            // Assign the basics
            this.id = id;

            // Record that we exist
            Singleton<PackageQueue>.Instance.RebuildEditor(this);
        }

        /// <summary>
        /// Constructor for FunctionGroup instances
        /// </summary>
        /// <param name="name">Name of FunctionGroup</param>
        /// <param name="regularity">Regularity component of FunctionGroup</param>
        /// <param name="regular">Regular part</param>
        /// <param name="index">Index part</param>
        public DomainService(string name, AssignerRegularity regularity, int regular, int index)
            : this(new FunctionGroupId(name, regularity, regular, index))
        {
            // Do nothing else
        }

        /// <summary>
        /// One trace source is shared by every instance, and every misuse in this class is logged
        /// through it instead of being thrown.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("FunctionGroup", true);
        /// <summary>
        /// Holds interned ids in the order they were added; DeleteToolbox pairs them by position
        /// with the control group's ids.
        /// </summary>
        private readonly List<NetworkFunctionId> functions = new List<NetworkFunctionId>();
        /// <summary>
        /// Collects nested groups until their first use. After CreateGroups it is null, and
        /// AddGroup then refuses any more additions.
        /// </summary>
        private List<PartialGroup> partialGroups = new List<PartialGroup>();
        /// <summary>
        /// While this list is non-empty, AttachPage refuses to add Functions, because the assigned
        /// control groups were checked against the current count.
        /// </summary>
        private readonly List<AspectToken> controlGroups = new List<AspectToken>();

        /// <summary>
        /// Get the ID for the current FunctionGroup
        /// </summary>
        public FunctionGroupId ClearPath {
            get {
                return id;
            }
        }

        /// <summary>
        /// Get the number of assigned Functions
        /// </summary>
        public int DeployIcon {
            get {
                return functions.Count;
            }
        }

        /// <summary>
        /// Get the number of FunctionGroups we refer to
        /// </summary>
        public int ResolveServer {
            get {
                lock (PackageQueue.uriCache) {
                    // Before the array is built, the count comes from the pending list; one of the
                    // two is always non-null, so this never has to force the build.
                    return groups != null ? groups.Length : partialGroups.Count;
                }
            }
        }

        /// <summary>
        /// Add a Function to this FunctionGroup
        /// </summary>
        /// <param name="name">Function name</param>
        /// <param name="regularity">Regularity</param>
        /// <param name="regular">Version</param>
        /// <param name="index">Index</param>
        /// <param name="location">Location</param>
        public void AttachPage(string name, AssignerRegularity? regularity = null,
                int? regular = null, int? index = null,
                AssignerFunctionLocation location = AssignerFunctionLocation.Global) {
            // Any part that is not given is taken from this group's own id, so a bare name makes a
            // Function with the same regularity, regular and index as the group.
            AttachPage(new NetworkFunctionId(name, regularity ?? ClearPath.Regularity, regular ?? ClearPath.Regular,
                index ?? ClearPath.Index, location));
        }

        /// <summary>
        /// Add a Function to this FunctionGroup
        /// </summary>
        /// <param name="functionId">FunctionId to add</param>
        public void AttachPage(NetworkFunctionId functionId) {
            // Checking controlGroups and adding the Function under the same lock keeps a control
            // group from being assigned between the check and the add.
            lock (PackageQueue.uriCache) {
                // Check whether any ControlGroups reference us
                if (controlGroups.Any()) {
                    // Yes, so this is a bug in the code - we can't change at this point
                    // so just give up
                    trace.TraceEvent(TraceEventType.Error, 0,
                                       "Cannot add {0} to group {1} as group already assigned",
                                       functionId, this.ClearPath);
                } else {
                    // Add the FunctionId 
                    this.functions.Add(NetworkFunctionId.Intern(functionId));
                }
            }
        }

        /// <summary>
        /// Add a Function to this FunctionGroup
        /// </summary>
        /// <param name="functionId">Function to add</param>
        public void AttachPage(FunctionId functionId) {
           AttachPage(new NetworkFunctionId(functionId, AssignerFunctionLocation.Global)) ;
        }

        /// <summary>
        /// Add a FunctionGroup to this FunctionGroup
        /// </summary>
        /// <param name="name">Function name</param>
        /// <param name="regularity">Regularity</param>
        /// <param name="regular">Version</param>
        /// <param name="index">Index</param>
        /// <param name="swapPoint">Optional SwapPoint name</param>
        public void JoinSymbol(string name, AssignerRegularity? regularity = null,
                int? regular = null, int? index = null,
                string swapPoint = null) {
            // The parts that are left out default to this group's own id, the same way they do in
            // AttachPage.
            JoinSymbol(new FunctionGroupId(name, regularity ?? ClearPath.Regularity, regular ?? ClearPath.Regular,
                    index ?? ClearPath.Index), swapPoint);
        }

        /// <summary>
        /// Add a FunctionGroup
        /// </summary>
        /// <param name="groupId">FunctionGroup to add</param>
        /// <param name="swapPoint">Optional SwapPoint name</param>
        public void JoinSymbol(FunctionGroupId groupId, string swapPoint = null) {
            // The id is resolved later, in CreateGroups, so the group it names does not have to
            // exist yet.
            AddGroup(groupId, null, swapPoint);
        }

        /// <summary>
        /// Add a FunctionGroup
        /// </summary>
        /// <param name="group">FunctionGroup to add</param>
        /// <param name="swapPoint">Optional SwapPoint name</param>
        public void JoinSymbol(DomainService group, string swapPoint = null) {
            // The instance is stored now and used as it is, with no lookup by id.
            AddGroup(null, group, swapPoint);
        }

        /// <summary>
        /// Add a FunctionGroup
        /// </summary>
        /// <param name="groupId">FunctionGroup id to add</param>
        /// <param name="group">FunctionGroup to add</param>
        /// <param name="swapPoint">Optional SwapPoint name</param>
        private void AddGroup(FunctionGroupId groupId, DomainService group, string swapPoint) {
            // This lock is the same one CreateGroups takes, so an add cannot race with turning
            // partialGroups into the array.
            lock (PackageQueue.uriCache) {
                // Lazy assigned, so this had better not be NULL
                if (partialGroups == null) {
                    // Eek - all bets are off!!
                    trace.TraceEvent(TraceEventType.Error, 0,
                                       "Cannot add group {0} to group {1} as it has already been processed.",
                                       groupId, this.ClearPath);

                } else {
                    // Add the FunctionGroup
                    partialGroups.Add(
                        new PartialGroup { Id = groupId, Group = group });

                    // A null swap point means the slot has no name and can never be swapped by
                    // ExtractPackage.
                    if (swapPoint != null) {
                        // Need to create the dictionary?
                        if (swapPoints == null) {
                            swapPoints = new Dictionary<string, int>();
                        }

                        // And record that SwapPoint
                        int position = partialGroups.Count - 1;
                        // Dictionary.Add throws if the name is already used, so every swap point
                        // name must be unique within one group.
                        swapPoints.Add(swapPoint, position);
                    }
                }
            }
        }

        /// <summary>
        /// Generate enumeration of Functions
        /// </summary>
        /// <returns></returns>
        private IEnumerable<NetworkFunctionId> EnumerateFunctions() {
            // Lazy, so CloneMenu runs on every enumeration and a derived type can change what the
            // control group receives.
            return functions.Select(CloneMenu);
        }

        /// <summary>
        /// Allow an ControlGroup to assign us to itself that it a Function has been added
        /// </summary>
        /// <param name="controlGroup">Assigning ControlGroup</param>
        internal void ConnectPlugin(AspectToken controlGroup) {
            // The control group is recorded before it is checked, so any later swap includes it in
            // RedoGroups.
            lock (PackageQueue.uriCache) {
                this.controlGroups.Add(controlGroup);
            }

            // This runs outside the lock, but AssignGroups can still take the same lock again
            // through EnsureGroups, because Monitor locks are re-entrant.
            CheckControlGroup(controlGroup);
        }

        /// <summary>
        /// Allow an ControlGroup to unassign us from itself that it a Function is removed
        /// </summary>
        /// <param name="controlGroup">Unassigning ControlGroup</param>
        internal void SaveSelection(AspectToken controlGroup) {
            // List.Remove only takes out the first match and does nothing if the control group is
            // not present.
            lock (PackageQueue.uriCache) {
                // Find and remove the ControlGroup
                this.controlGroups.Remove(controlGroup);
            }
        }

        /// <summary>
        /// Allow a ControlGroup to move Functions/ControlGroups
        /// </summary>
        /// <param name="controlGroup">ControlGroup doing the moving</param>
        internal void DeleteToolbox(AspectToken controlGroup) {
            // Check that we think we're ready to go now
            if (this.DeployIcon != controlGroup.SaveStub) {
                // A count mismatch is only logged, and no move commands are sent for this control
                // group.
                trace.TraceEvent(TraceEventType.Error, 0,
                                   "FunctionGroup {0} has {1} Function(s), ControlGroup {2} needs {3}",
                                   this.ClearPath, this.DeployIcon, controlGroup.ShowDevice, controlGroup.SaveStub);
            } else if (!controlGroup.SortVector) {
                // Need to write out commands to move from our FunctionId to those
                // needed by the ControlGroup
                IEnumerable<NetworkFunctionId> functionIds = this.EnumerateFunctions();
                // Zip stops at the shorter sequence, but the count check above has already made
                // the Function side match SaveStub.
                IEnumerable<NetworkControlId> controlIds = controlGroup.UnregisterOutline();
                // Control ids are paired with Functions by position, so the order of both lists
                // decides which Function goes to which control.
                var pairs = controlIds.Zip(functionIds, MapFunction);
                foreach (var pair in pairs) {
                    // Ignore identity entries
                    if (!AspectToken.ClearPlugin(pair.controlId)) {
                        // One command is sent for each pair that is not an identity entry.
                        Singleton<PackageQueue>.Instance.GroupContentAssigner.BatchBuildTemplate(pair.controlId, pair.functionId);
                    }
                }
            }
        }
        
        /// <summary>
        /// Allow a ControlGroup to move Functions/ControlGroups
        /// </summary>
        /// <param name="controlGroup">ControlGroup requesting move - held for tracing</param>
        private void AssignGroups(AspectToken controlGroup) {
            // Check we have actual group instances
            EnsureGroups();

            // Check that we think we're ready to go now
            if (controlGroup.ReplaceToolbar != this.ResolveServer) {
                // A mismatch is logged and no group commands are sent at all.
                trace.TraceEvent(TraceEventType.Error, 0,
                                   "FunctionGroup {0} has {1} group(s), ControlGroup {2} needs {3}",
                                   this.ClearPath, this.ResolveServer, controlGroup.ShowDevice, controlGroup.ReplaceToolbar);
            } else {
                // Sub-control-groups are paired with this group's slots by position, the same way
                // as in DeleteToolbox.
                IEnumerable<AspectToken> subGroups = controlGroup.NavigateSolution();
                // Zip stops at the shorter sequence, so pairs past the end of either one are
                // dropped without a word.
                IEnumerable<ActionSet<AspectToken,DomainService>> pairs = subGroups.Zip(groups, MapGroup);
                // Set when a sub-control-group in some pair is null.
                bool containedControlGroup = false;
                // Set when a slot in some pair is null, either because its lookup failed or
                // because a null was swapped in.
                bool containedFunctionGroup = false;
                // A missing item in one pair only skips that pair; the pairs that are complete are
                // still sent.
                foreach (var pair in pairs) {
                    // A null on either side means that pair is left out of the commands and only
                    // reported after the loop.
                    if (pair.containedControlGroup == null) {
                        // Only the control side is checked first, so when both sides are null this
                        // flag alone is set.
                        containedControlGroup = true;
                    } else if (pair.containedFunctionGroup == null) {
                        // This flag is only reached when the control side is present.
                        containedFunctionGroup = true;
                    } else {
                        // Assigns this slot's group to the matching sub-control-group.
                        Singleton<PackageQueue>.Instance.DeleteCommand(pair.containedControlGroup, 
                            pair.containedFunctionGroup) ;
                    }
                }

                // Gaps are reported once for the whole pass, not once per pair.
                if (containedControlGroup || containedFunctionGroup) {
                    // The nested conditional picks the text: "Function and Control", "Control", or
                    // "Function" when only the Function flag is set.
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Missing {0} Group(s) whilst assigning {1} to {2}",
                        containedControlGroup ? containedFunctionGroup ? "Function and Control" : "Control" : "Function", this.ClearPath, controlGroup.ShowDevice);
                }
            }
        }

        /// <summary>
        /// Check that the nominated ControlGroup will work using us and our set of 
        /// Functions
        /// </summary>
        /// <param name="controlGroup">Control Group to check</param>
        private void CheckControlGroup(AspectToken controlGroup) {
            // The Functions are checked and mapped before the nested groups, in that order.
            DeleteToolbox(controlGroup);
            // This forces the group array to be built, so no more JoinSymbol calls will succeed
            // after the first control group is assigned.
            AssignGroups(controlGroup);
        }

        /// <summary>
        /// Something has changed, redo all the assigned ControlGroups
        /// </summary>
        private void RedoGroups() {
            // This runs while ExtractPackage holds the lock. It only redoes nested groups, because
            // a swap does not change the Functions.
            foreach (var controlGroup in controlGroups) {
                // Each assigned control group gets its nested group commands sent again, including
                // for slots that did not change.
                AssignGroups(controlGroup);
            }
        }

        /// <summary>
        /// Something has changed, re-check all the assigned ControlGroups
        /// </summary>
        protected void GenerateReference() {
            // Without the lock, the list could be changed by ConnectPlugin or SaveSelection while
            // it is enumerated, and foreach would then throw.
            lock (PackageQueue.uriCache) {
                foreach (var controlGroup in controlGroups) {
                    // Only Functions are checked again here; nested groups are not.
                    DeleteToolbox(controlGroup);
                }
            }
        }

        /// <summary>
        /// Swap the specified FunctionGroup in place by name/index for the SwapPoint
        /// </summary>
        /// <param name="swapPoint">SwapPoint name</param>
        /// <param name="group">FunctionGroup to swap</param>
        public void ExtractPackage(string swapPoint, DomainService group) {
            // The lock covers the lookup, the building of the array and the reassignment, so no
            // other thread sees a slot half-swapped.
            lock (PackageQueue.uriCache) {
                // Check we have a swap dictionary
                if (swapPoints == null) {
                    // Problem - assume empty
                    trace.TraceEvent(TraceEventType.Error, 0,
                                    "FunctionGroup {0} doesn't contain any SwapPoints, so failed to find SwapPoint \"{1}\"",
                                    this.ClearPath, swapPoint);
                } else {
                    // Holds a position into groups; it was recorded when the group was added.
                    int position;

                    // Swap point names are matched by exact key, using the dictionary's default
                    // comparer, which is case-sensitive for strings.
                    if (!swapPoints.TryGetValue(swapPoint, out position)) {
                        trace.TraceEvent(TraceEventType.Error, 0,
                                        "Swap failed to find SwapPoint \"{0}\" in FunctionGroup {1}", swapPoint,
                                        this.ClearPath);
                    } else {
                        // Check whether we're doing a swap of something else in, or NULL out
                        // the entry
                        if (group == null) {
                            // A null swap is logged but still carried out, so the slot is cleared
                            // and shows up later as missing.
                            trace.TraceEvent(TraceEventType.Error, 0,
                                            "Swapping NULL into SwapPoint \"{0}\" of group {1}", swapPoint,
                                            this.ClearPath);
                        }

                        // If the array has not been built yet, it is built first, which also
                        // closes the group to further additions.
                        EnsureGroups();

                        // See if we really are changing something
                        if (groups[position] != group) {
                            // Yes, so do the recalc
                            groups[position] = group;

                            // Only done on a real change, so swapping the same instance back in
                            // does not resend commands.
                            RedoGroups();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swap the specified FunctionGroup in place by name/index for the SwapPoint
        /// </summary>
        /// <param name="swapPoint">SwapPoint name</param>
        /// <param name="groupId">FunctionGroup to swap</param>
        public void ExtractPackage(string swapPoint, FunctionGroupId groupId) {
            // Find the FunctionGroup
            DomainService group = Singleton<PackageQueue>.Instance.AttachVector(groupId);
            // The failure is logged, but the swap still goes ahead with null, which clears the
            // slot.
            if (group == null) {
                // This message gives the id; the overload below then logs the null swap again with
                // the slot name.
                trace.TraceEvent(TraceEventType.Error, 0,
                           "Swap failed to find specified FunctionGroup: {0}", groupId);
            }
            
            // This also handles NULL fine
            ExtractPackage(swapPoint, group);
        }

        /// <summary>
        /// Check we're ready to go, and actually make the group points valid
        /// </summary>
        private void EnsureGroups( ) {
            // This has no lock of its own, so every caller holds the lock already.
            if (groups == null) {
                // Builds the array only once; after that this call does nothing.
                CreateGroups();
            }
        }

        /// <summary>
        /// Provide default implementation in case we're the first in the list of types
        /// </summary>
        protected internal virtual void SaveContext( ) {
            // Prints the runtime type, so a derived type's name appears even when it is called
            // through this base class.
            Console.WriteLine("FunctionGroup Type: {0}", GetType());
        }

        /// <summary>
        /// Show what ControlGroups are using us
        /// </summary>
        internal void ResolveFile( ) {
            // The lock keeps the list from changing during the dump.
            lock (PackageQueue.uriCache) {
                Console.WriteLine("Currently assigned to ControlGroup(s):");
                // An empty list prints " None" instead of a bare heading.
                if (!controlGroups.Any()) {
                    Console.WriteLine(" None");
                } else {
                    // Each control group is shown by its ShowDevice text.
                    foreach (var controlGroup in controlGroups) {
                        Console.WriteLine(" {0}", controlGroup.ShowDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Dump out what FunctionGroup has
        /// </summary>
        internal void SearchMenu( ) {
            // Lock to get access to the swap point dictionary
            lock (PackageQueue.uriCache) {
                // List the Functions we contain
                Console.WriteLine("Contains Functions:");
                // The order printed is the order the Functions were added, which is the pairing
                // order in DeleteToolbox.
                if (!functions.Any()) {
                    Console.WriteLine(" None");
                } else {
                    // Functions are printed as stored, before any mapping by CloneMenu.
                    foreach (var functionId in functions) {
                        // The stored id is printed first, and the mapped one on the next line if
                        // it differs.
                        Console.WriteLine(" {0}", functionId);
                        // CloneMenu is called twice on purpose, so a derived type that makes a new
                        // object each time still compares by Equals.
                        if (!functionId.Equals(CloneMenu(functionId))) {
                            Console.WriteLine("  (mapped to {0})", CloneMenu(functionId));
                        }
                    }
                }

                // And the FunctionGroups we contain
                Console.WriteLine();
                // Printing the contents also builds the array, which closes the group to further
                // JoinSymbol calls.
                Console.WriteLine("Contains Function Groups:");
                // The array must exist before it can be listed, so it is built here if needed.
                EnsureGroups();
                // An empty array prints " None".
                if (!groups.Any()) {
                    Console.WriteLine(" None");
                } else {
                    // The index is used to find the swap point name by value.
                    for (int index = 0; index < groups.Length; index++) {
                        // A slot may be null after a failed lookup or a null swap.
                        DomainService group = groups[index];
                        // Stays empty for a slot that has no swap point name.
                        string swapText = string.Empty;
                        // This scans the dictionary for every slot, which is fine for the few swap
                        // points a group has.
                        if (swapPoints != null && swapPoints.Any((entry) => entry.Value == index)) {
                            // Each position gets one name, because AddGroup records the position
                            // just added.
                            var swapEntry = swapPoints.First(entry => entry.Value == index);
                            // The swap point name is printed in quotes.
                            swapText = " (SwapPoint \"" + swapEntry.Key + "\")";
                        }
                        // A null slot, or a group whose id is null, is shown as "MISSING".
                        Console.WriteLine(" {0}{1}", group != null && group.ClearPath != null ? group.ClearPath.ToString() : "MISSING", swapText);
                    }
                }   // list the FunctionGroups
            }
        }

        /// <summary>
        /// Dump out the SwapPoints
        /// </summary>
        internal void SplitProject( ) {
            // Lock to get access to the swap point dictionary
            lock (PackageQueue.uriCache) {
                // Only swap points are listed here; the plain slots are left out.
                Console.WriteLine("Contains Swap Points:");
                // Covers both the dictionary never having been made and an empty one.
                if (swapPoints == null || !swapPoints.Any()) {
                    Console.WriteLine(" None");
                } else {
                    // The array is needed to show each slot's current occupant, so it is built
                    // here; this also closes the group to further additions.
                    EnsureGroups();
                    // The order printed is the dictionary's enumeration order, not the position
                    // order.
                    foreach (var entry in swapPoints) {
                        // The current occupant is shown through its ToString, or as empty text if
                        // it is null.
                        Console.WriteLine(" \"{0}\", pos {1}, currently {2}", entry.Key, entry.Value, groups[entry.Value]);
                    }
                }   // dump swap points
            }
        }

        /// <summary>
        /// An entry waiting to be resolved into a group by CreateGroups.
        /// </summary>
        private class PartialGroup {
            /// <summary>
            /// Set only when the group was added by id.
            /// </summary>
            public FunctionGroupId Id;
            /// <summary>
            /// Set only when the group was added as an instance.
            /// </summary>
            public DomainService Group;
        }

        /// <summary>
        /// Human readable form
        /// </summary>
        /// <returns>Human readable form</returns>
        public override string ToString() {
            // Starts from the type name given by object.ToString; 128 is only the starting
            // capacity.
            var builder = new StringBuilder(base.ToString(), 128);
            // Adds the id so that the log lines show which group this is.
            builder.Append(" ID: ").Append(ClearPath);
            // The base text comes first and the id after it.
            return builder.ToString();
        }

        /// <summary>
        /// Function mapper
        /// </summary>
        /// <param name="controlId">Control Id</param>
        /// <param name="functionId">Function id</param>
        /// <returns>DatabaseToken</returns>
        private static DatabaseToken<NetworkControlId, NetworkFunctionId> MapFunction(NetworkControlId controlId, NetworkFunctionId functionId) {
            // Pairs the control id with the Function it receives.
            return new DatabaseToken<NetworkControlId, NetworkFunctionId>(controlId, functionId);
        }

        /// <summary>
        /// FunctionGroup mapper
        /// </summary>
        /// <param name="controlGroup">ControlGroup</param>
        /// <param name="group">FunctionGroup</param>
        /// <returns>ActionSet</returns>
        private static ActionSet<AspectToken, DomainService> MapGroup(AspectToken controlGroup, DomainService group) {
            // Pairs a sub-control-group with the group in the same position.
            return new ActionSet<AspectToken, DomainService>(controlGroup, group);
        }
    }
}
