using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Components
    /// </summary>
    public class ComponentSet
    {
        /// <summary>
        /// Logging
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FunctionGroup", true);

        /// <summary>
        ///  FunctionGroupId of this FunctionGroup
        /// </summary>
        private readonly FunctionGroupId functionGroupId;

        /// <summary>
        ///  Array of real FunctionGroups contained in this FunctionGroup, or null if it hasn't been initialized yet
        /// </summary>
        private ComponentSet[] containedFunctionGroup;

        /// <summary>
        ///  FunctionGroup ID of this FunctionGroup
        /// </summary>
        public FunctionGroupId ChangeDrive { get { return functionGroupId; } }

        /// <summary>
        /// List of Functions in this FunctionGroup
        /// </summary>
        private readonly List<NetworkFunctionId> swapPoints = new List<NetworkFunctionId>();

        /// <summary>
        /// Dictionary of SwapPoint names to structural indexes, or null if SwapPoints not in use
        /// </summary>
        private Dictionary<string, int> nameToSwapPoint;

        /// <summary>
        /// Number of Functions in this FunctionGroup
        /// </summary>
        public int SplitControl { get { return this.swapPoints.Count; } }

        /// <summary>
        ///  Number of real FunctionGroups contained in this FunctionGroup, respecting any SwapPoint mapping if necessary.
        /// </summary>
        public int GenerateSymbol
        {
            get
            {
                bool gotLock = false;
                int answer;
                try
                {
                    // The same static lock as every other member, so the count cannot be read
                    // while RebuildSetup swaps one collection for the other.
                    Monitor.Enter(ToolbarStack.nameHandle, ref gotLock);
                    // The count comes from the data list until RebuildSetup runs and from the
                    // built array afterwards; both hold the same number of entries, because
                    // building keeps null slots.
                    answer = (containedFunctionGroup == null) ? containedFunctionGroupData.Count : containedFunctionGroup.Length;
                }
                finally
                {
                    if (gotLock)
                        Monitor.Exit(ToolbarStack.nameHandle);
                }
                return answer;
            }
        }

        public ComponentSet(FunctionGroupId functionGroupId)
        {
            this.functionGroupId = functionGroupId;

            // Registration happens at the end of construction, with an ID but no Functions or
            // child groups yet.
            Singleton<ToolbarStack>.Instance.FindView(this);
        }

        public ComponentSet(string name, AssignerRegularity regularity, int regular, int index)
            : this(new FunctionGroupId(name, regularity, regular, index))
        {
        }

        private void ConnectView()
        {
            // Empty on purpose
        }

        /// <summary>
        /// Adds a Function to this FunctionGroup, built from the given name and any supplied
        /// regularity, regular and index (defaulting to those of this FunctionGroup).
        /// </summary>
        public void ReplacePage(string name, AssignerRegularity? regularity = null, int? regular = null, int? index = null,
            AssignerFunctionLocation location = AssignerFunctionLocation.Local)
        {
            ReplacePage(new NetworkFunctionId(name, regularity ?? ChangeDrive.Regularity,
                regular ?? ChangeDrive.Regular, index ?? ChangeDrive.Index, location));
        }

        /// <summary>
        /// Adds Function to this FunctionGroup.
        /// </summary>
        public void ReplacePage(NetworkFunctionId networkFunctionId)
        {
            bool gotLock = false;
            try
            {
                System.Threading.Monitor.Enter(ToolbarStack.nameHandle, ref gotLock);
                // Functions may only be added before any ControlGroup assignment; after that the
                // request is logged and dropped, so the Function list matches what ChangePane has
                // already handed out.
                if (firstVersionOfAssigner.Any())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot add {0} to group {1} as group already assigned", networkFunctionId, ChangeDrive);
                }
                else
                    swapPoints.Add(NetworkFunctionId.Intern(networkFunctionId));
            }
            finally
            {
                if (gotLock)
                    System.Threading.Monitor.Exit(ToolbarStack.nameHandle);
            }
        }

        /// <summary>
        ///  Add FunctionId to this FunctionGroup.
        /// </summary>
        public void ReplacePage(FunctionId functionId)
        {
            ReplacePage(new NetworkFunctionId(functionId, AssignerFunctionLocation.Local));
        }

        /// <summary>
        ///  Adds a real FunctionGroup using the supplied FunctionGroup ID. 
        /// </summary>
        public void BatchBuildRegistry(string name, AssignerRegularity? regularity = null, int? regular = null, int? index = null,
            string swp = null)
        {
            BatchBuildRegistry(new FunctionGroupId(name, regularity ?? ChangeDrive.Regularity,
                regular ?? ChangeDrive.Regular, index ?? ChangeDrive.Index), swp);
        }

        /// <summary>
        ///   Adds a real FunctionGroup using the supplied FunctionGroup ID.
        /// </summary>
        public void BatchBuildRegistry(FunctionGroupId functionGroupId, string switchPoint = null)
        {
            DetachPlugin(functionGroupId: functionGroupId, functionGroup: null, switchPoint: switchPoint);
        }

        /// <summary>
        /// Adds a real FunctionGroup using the supplied FunctionGroup (not ID) 
        /// </summary>
        public void BatchBuildRegistry(ComponentSet control, string swp = null)
        {
            DetachPlugin(null, control, swp);
        }

        /// <summary>
        /// Adds a real FunctionGroup using either the supplied FunctionGroup ID or the supplied FunctionGroup.
        /// </summary>
        private void DetachPlugin(FunctionGroupId functionGroupId, ComponentSet functionGroup, string switchPoint)
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(ToolbarStack.nameHandle, ref gotLock);
                // Null means RebuildSetup has already turned the IDs into the built array, which
                // no longer accepts additions.
                if (containedFunctionGroupData == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot add group {0} to group {1} as it has already been processed.",
                        functionGroupId, ChangeDrive);
                }
                else
                {
                    containedFunctionGroupData.Add(new EmulatorCollection
                    {
                        functionGroupId = functionGroupId,
                        functionGroup = functionGroup
                    });

                    if (switchPoint != null)
                    {
                        if (nameToSwapPoint == null)
                            nameToSwapPoint = new Dictionary<string, int>();
                        // The SwapPoint name records the child's position in the data list, which
                        // is the same position it gets in the built array, so names stay valid
                        // after RebuildSetup.
                        int index = containedFunctionGroupData.Count - 1;
                        // Dictionary.Add throws ArgumentException on a duplicate SwapPoint name;
                        // the lock is still released by the finally block.
                        nameToSwapPoint.Add(switchPoint, index);
                    }
                }
            }
            finally
            {
                if (gotLock)
                    Monitor.Exit(ToolbarStack.nameHandle);
            }
        }

        /// <summary>
        /// The IDs of the Functions this FunctionGroup contains, as mapped by <see cref="SortContext"/>.
        /// </summary>
        private System.Collections.Generic.IEnumerable<NetworkFunctionId> NetworkFunctionIds()
        {
            // Deferred: each Function is passed through SortContext when the result is enumerated,
            // not when this method is called.
            return swapPoints.Select(SortContext);
        }

        /// <summary>
        /// When the Function set has been assigned to this ControlGroup, assign the appropriate Functions
        /// to this FunctionGroup and pass it control (if there are no remaining FunctionGroups to process)
        /// </summary>
        internal void DeployDisk(PaneSite controlGroup)
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(ToolbarStack.nameHandle, ref gotLock);
                // The assignment is recorded before the matching runs, so Functions added after
                // this point are refused.
                this.firstVersionOfAssigner.Add(controlGroup);
            }
            finally
            {
                if (gotLock)
                    Monitor.Exit(ToolbarStack.nameHandle);
            }

            // Runs outside the lock because SearchPackage takes the lock itself through
            // GenerateSymbol and RebuildSetup.
            SelectDevice(controlGroup);
        }

        internal void UncheckProject(PaneSite controlGroup)
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(ToolbarStack.nameHandle, ref gotLock);
                this.firstVersionOfAssigner.Remove(controlGroup);
            }
            finally
            {
                if (gotLock)
                    Monitor.Exit(ToolbarStack.nameHandle);
            }
        }

        internal void ChangePane(PaneSite controlGroup)
        {
            // Functions are matched to Controls by position, so the counts must be equal; if they
            // are not, nothing is assigned.
            if (SplitControl != controlGroup.DisableNode)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "FunctionGroup {0} has {1} Function(s), ControlGroup {2} needs {3}",
                    ChangeDrive, SplitControl, controlGroup.CloseConfig, controlGroup.DisableNode);
                return;
            }

            if (!controlGroup.FindDockingPane)
            {
                System.Collections.Generic.IEnumerable<NetworkFunctionId> networkFunctionIds = NetworkFunctionIds();
                System.Collections.Generic.IEnumerable<NetworkControlId> controlIds = controlGroup.CleanReference();

                // Zip pairs the nth Control with the nth mapped Function and stops at the shorter
                // sequence; the counts are already known to be equal here.
                var zippedAndChanged = controlIds.Zip(networkFunctionIds,
                    (controlId, networkFunctionId) => new BookmarkLayout<NetworkControlId, NetworkFunctionId>(controlId, networkFunctionId));

                // Assign each Function to a Control
                foreach (BookmarkLayout<NetworkControlId, NetworkFunctionId> pair in zippedAndChanged)
                {
                    // Note: the Control might have already been matched with a Function (and we don't want to assign the Function twice)
                    if (!PaneSite.CleanTextFile(pair.controlId))
                        Singleton<ToolbarStack>.Instance.GroupContentAssigner.OrderDisk(pair.controlId, pair.functionId);
                }
            }
        }

        private void SearchPackage(PaneSite controlGroup)
        {
            // The build happens first so that GenerateSymbol counts the built array and the Zip
            // below never sees a null array.
            PrintFile();

            if (GenerateSymbol != controlGroup.ChangeMethod)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "FunctionGroup {0} has {1} group(s), ControlGroup {2} needs {3}", ChangeDrive,
                    GenerateSymbol, controlGroup.CloseConfig,
                    controlGroup.ChangeMethod);
                return;
            }

            System.Collections.Generic.IEnumerable<PaneSite> switchPoints = controlGroup.NavigateActivator();
            // Child groups are paired with the ControlGroup's slots by position, so SwapPoint
            // positions decide which slot each child fills.
            var zippedAndChanged = switchPoints.Zip(this.containedFunctionGroup,
                (switchPoint, functionGroup) => new AddinStack<PaneSite, ComponentSet>(switchPoint, functionGroup));

            bool missingControlGroup = false;
            bool missingFunctionGroup = false;

            foreach (AddinStack<PaneSite, ComponentSet> pair in zippedAndChanged)
            {
                // A pair with a null side is skipped but the loop continues, so the remaining
                // slots are still assigned; one combined error is logged at the end.
                if (pair.containedControlGroup == null)
                    missingControlGroup = true;
                else if (pair.containedFunctionGroup == null)
                    missingFunctionGroup = true;
                else
                    Singleton<ToolbarStack>.Instance.CopyCommand(pair.containedControlGroup, pair.containedFunctionGroup);
            }

            if (missingControlGroup || missingFunctionGroup)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Missing {0} Group(s) whilst assigning {1} to {2}",
                    missingControlGroup ?
                        (missingFunctionGroup ? "Function and Control" : "Control")
                        : "Function",
                    ChangeDrive,
                    controlGroup.CloseConfig);
            }
        }

        /// <summary>
        /// When this FunctionGroup has been assigned to a ControlGroup, assign the appropriate
        /// Functions and FunctionGroups
        /// </summary>
        private void SelectDevice(PaneSite controlGroup)
        {
            ChangePane(controlGroup);
            SearchPackage(controlGroup);
        }

        /// <summary>
        /// Reassigns the contained FunctionGroups to every ControlGroup this FunctionGroup is assigned to
        /// </summary>
        private void CloseSelection()
        {
            foreach (var controlGroup in firstVersionOfAssigner)
            {
                SearchPackage(controlGroup);
            }
        }

        protected void HideXmlFile()
        {
            foreach (PaneSite controlGroup in firstVersionOfAssigner)
            {
                ChangePane(controlGroup);
            }
        }

        /// <summary>
        /// Swap the specified expression switchPoint with the given FunctionGroup
        /// </summary>
        public void RegisterContext(string switchPoint, ComponentSet functionGroup)
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(ToolbarStack.nameHandle, ref gotLock);
                if (nameToSwapPoint == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "FunctionGroup {0} doesn't contain any SwapPoints, so failed to find SwapPoint \"{1}\"",
                        ChangeDrive, switchPoint);
                }
                else
                {
                    int position;
                    if (!nameToSwapPoint.TryGetValue(switchPoint, out position))
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Swap failed to find SwapPoint \"{0}\" in FunctionGroup {1}",
                            switchPoint, ChangeDrive);
                    }
                    else
                    {
                        // A null swap is logged but still carried out; that slot then counts as
                        // missing in later assignments.
                        if (functionGroup == null)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "Swapping NULL into SwapPoint \"{0}\" of group {1}",
                                switchPoint, ChangeDrive);
                        }

                        // The array must exist before it can be indexed by position, so a swap
                        // forces the deferred build.
                        PrintFile();
                        // Only an actual change triggers reassignment; swapping in the group that
                        // is already there leaves every ControlGroup untouched.
                        if (this.containedFunctionGroup[position] != functionGroup)
                        {
                            this.containedFunctionGroup[position] = functionGroup;
                            // Each ControlGroup this group is assigned to gets its child groups
                            // matched again, so the new group reaches every assignment. This runs
                            // while the lock is held.
                            CloseSelection();
                        }
                    }
                }
            }
            finally
            {
                if (gotLock)
                    Monitor.Exit(ToolbarStack.nameHandle);
            }
        }

        /// <summary>
        /// Swap the specified expression switchPoint with the given FunctionGroup
        /// </summary>
        public void RegisterContext(string switchPoint, FunctionGroupId functionGroupId)
        {
            ComponentSet functionGroup = Singleton<ToolbarStack>.Instance.UncheckWindow(functionGroupId);
            if (functionGroup == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Swap failed to find specified FunctionGroup: {0}", functionGroupId);
            }
            // Runs even if the lookup failed, so an unknown ID swaps null into the SwapPoint.
            RegisterContext(switchPoint, functionGroup);
        }

        /// <summary>
        /// Maps the Function id into a Function id via any SwapPoint map that might be in effect... see specializations
        /// for details
        /// </summary>
        /// <param name="networkFunctionId">The id to map</param>
        /// <returns>The mapped id</returns>
        protected virtual NetworkFunctionId SortContext(NetworkFunctionId networkFunctionId)
        {
            // The base class maps nothing; subclasses override this to remap Function IDs for
            // assignment and for the dump.
            return networkFunctionId;
        }

        /// <summary>
        /// Creates the actual FunctionGroups from the stored FunctionGroupIds
        /// 
        /// POST: containedFunctionGroup array is non-null.
        /// </summary>
        private void RebuildSetup()
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(ToolbarStack.nameHandle, ref gotLock);

                // Skipped when the array was already built, so repeated calls leave it as it is,
                // including any entries replaced by RegisterContext.
                if (containedFunctionGroupData != null)
                {
                    int count = this.containedFunctionGroupData.Count;
                    containedFunctionGroup = new ComponentSet[count];

                    for (int position = 0; position < count; position++)
                    {
                        EmulatorCollection theChildFunctionGroup = containedFunctionGroupData[position];

                        ComponentSet control = theChildFunctionGroup.functionGroup;
                        // A child added as a live instance is used directly; one added by ID is
                        // looked up now, so it only has to be registered by the time the array is
                        // first built, not when it was added.
                        if (control == null)
                        {
                            control = Singleton<ToolbarStack>.Instance.UncheckWindow(theChildFunctionGroup.functionGroupId);
                            if (control == null)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", theChildFunctionGroup.functionGroupId);
                            }
                        }

                        // A lookup that failed still stores null, keeping each position aligned
                        // with its index in nameToSwapPoint; SearchPackage and CloseMethod report
                        // these null slots as missing.
                        containedFunctionGroup[position] = control;
                    }

                    // Once this is null the build never runs again, and the data list is the only
                    // thing DetachPlugin checks: later additions are refused with an error, and
                    // GenerateSymbol switches from counting the data list to the array length.
                    containedFunctionGroupData = null; // we no longer need to indirect
                }

            }
            finally
            {
                if (gotLock)
                    Monitor.Exit(ToolbarStack.nameHandle);
            }
        }

        /// <summary>
        /// Rebuilds FunctionGroups if they haven't already been built.
        /// </summary>
        private void PrintFile()
        {
            if (containedFunctionGroup == null)
            {
                RebuildSetup();
            }
        }

        /// <summary>
        /// Debug method to dump the type of this FunctionGroup
        /// </summary>
        protected internal virtual void ChangeGroup()
        {
            Console.WriteLine("FunctionGroup Type: {0}", this.GetType());
        }

        /// <summary>
        /// Debug method to dump the ControlGroups this FunctionGroup is currently assigned to
        /// </summary>
        internal void IncreaseServer()
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(ToolbarStack.nameHandle, ref gotLock);

                Console.WriteLine("Currently assigned to ControlGroup(s):");
                if (!firstVersionOfAssigner.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    foreach (var controlGroup in firstVersionOfAssigner)
                    {
                        Console.WriteLine(" {0}", controlGroup.CloseConfig);
                    }
                }
            }
            finally
            {
                if (gotLock)
                    Monitor.Exit(ToolbarStack.nameHandle);
            }
        }

        /// <summary>
        /// Debug method to dump the Functions and FunctionGroups of this FunctionGroup (FunctionGroups are built if they haven't been already)
        /// </summary>
        internal void CloseMethod()
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(ToolbarStack.nameHandle, ref gotLock);

                // Dump Functions
                Console.WriteLine("Contains Functions:");
                if (!swapPoints.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    foreach (var function in swapPoints)
                    {
                        Console.WriteLine(" {0}", function);
                        // The mapped ID is shown only when SortContext actually changed it.
                        if (!function.Equals(SortContext(function)))
                        {
                            Console.WriteLine("  (mapped to {0})", SortContext(function));
                        }
                    }
                }

                // Dump FunctionGroup IDs
                Console.WriteLine();
                Console.WriteLine("Contains Function Groups:");
                PrintFile();
                // PrintFile above guarantees this array exists, so calling Any on it is always
                // valid here.
                if (!this.containedFunctionGroup.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    for (int position = 0; position < this.containedFunctionGroup.Length; position++)
                    {
                        ComponentSet emulationSet = this.containedFunctionGroup[position];
                        string swapPointName = string.Empty;
                        if (nameToSwapPoint != null)
                        {
                            // Several names can point to the same position; only the first one
                            // found is printed.
                            var nameMaps = nameToSwapPoint.Where(p => p.Value == position);
                            if (nameMaps.Any())
                            {
                                var nameMap = nameToSwapPoint.First(p => p.Value == position);
                                swapPointName = " (SwapPoint \"" + nameMap.Key + "\")";
                            }
                        }
                        // A null slot, which comes from a failed lookup or a null swap, is printed
                        // as MISSING.
                        Console.WriteLine(" {0}{1}", (emulationSet != null && emulationSet.ChangeDrive != null) ? emulationSet.ChangeDrive.ToString() : "MISSING", swapPointName);
                    }
                }
            }
            finally
            {
                if (gotLock)
                    Monitor.Exit(ToolbarStack.nameHandle);
            }
        }

        /// <summary>
        /// Debug method to dump the SwapPoints of this FunctionGroup
        /// </summary>
        internal void DeleteRegistry()
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(ToolbarStack.nameHandle, ref gotLock);
                Console.WriteLine("Contains Swap Points:");
                if (nameToSwapPoint == null || !nameToSwapPoint.Any())
                {
                    Console.WriteLine(" None");
                }
                else
                {
                    // Positions are only valid for the built array, so it is built before they are
                    // read.
                    PrintFile();
                    foreach (var swapPoint in nameToSwapPoint)
                    {
                        Console.WriteLine(" \"{0}\", pos {1}, currently {2}", swapPoint.Key, swapPoint.Value, this.containedFunctionGroup[swapPoint.Value]);
                    }
                }
            }
            finally
            {
                if (gotLock)
                    Monitor.Exit(ToolbarStack.nameHandle);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString(), 128);
            sb.Append(" ID: ").Append(ChangeDrive);
            return sb.ToString();
        }

        /// <summary>
        /// ControlGroups this FunctionGroup is assigned to
        /// </summary>
        private readonly List<PaneSite> firstVersionOfAssigner = new List<PaneSite>();

        private class EmulatorCollection
        {
            public FunctionGroupId functionGroupId;
            public ComponentSet functionGroup;
        }

        /// <summary>
        /// IDs of real FunctionGroups contained in this FunctionGroup, or null if they
        /// have already been built (into <see cref="containedFunctionGroup"/>)
        /// </summary>
        private List<EmulatorCollection> containedFunctionGroupData = new List<EmulatorCollection>();
    }

    /// <summary>
    ///  ComparableFunctionGroupId (useful for role queries)
    ///  
    ///  The utility of this class is that it's hashable and comparable (unlike an ordinary FunctionGroup), and
    ///  easily translatable to an actual FunctionGroup ID
    /// </summary>
    public class EmulatorDesigner : DirectoryTable
    {
        public EmulatorDesigner(AssignerRegularity regularity, int regular, int index)
        {
            Regularity = regularity;
            Regular = regular;
            Index = index;
        }

        public AssignerRegularity Regularity { get; private set; }
        public int Regular { get; private set; }
        public int Index { get; private set; }

        public FunctionGroupId SearchServer(string name)
        {
            FunctionGroupId functionGroupId = new FunctionGroupId(name,
                                    this.Regularity, this.Regular, this.Index);
            return functionGroupId;
        }

        public FunctionGroupId SearchServer(string name, int index)
        {
            FunctionGroupId functionGroupId = new FunctionGroupId(name,
                                    this.Regularity, this.Regular, index);
            return functionGroupId;
        }

        public bool OrderDisk(EmulatorDesigner other)
        {
            // Comparison requires the same runtime type, so a subclass instance never equals a
            // base instance that has the same values.
            if (Object.ReferenceEquals(other, null))
                return false;

            if (Object.ReferenceEquals(this, other))
                return true;

            if (other.GetType() != this.GetType())
                return false;

            // The equality rule is all three fields equal, for example the same Regularity,
            // Regular 2 and Index 5.
            return (Regularity == other.Regularity) && (Regular == other.Regular) && (Index == other.Index);
        }

        public override bool Equals(object obj)
        {
            return OrderDisk(obj as EmulatorDesigner);
        }

        public override int GetHashCode()
        {
            // a no-frills combination
            return (Convert.ToInt32(Regularity) ^ Regular ^ Index);
        }
    }


    public static class ClientTree
    {
        public static System.Collections.Generic.IEnumerable<FunctionGroupId>
            LoadMenuItem(this System.Collections.Generic.IEnumerable<DirectoryTable> original, string name)
        {
            var answer = original.Select(rule => rule.SearchServer(name));
            return answer;
        }

        public static System.Collections.Generic.IEnumerable<BuilderCollection.ActionEditor>
            RebuildNode(this System.Collections.Generic.IEnumerable<DirectoryTable> original, string name, string index)
        {
            // Each rule yields a pair of IDs built from the same rule's Regularity, Regular and
            // Index, one using name and one using index as the group name.
            var answer = original.Select(rule => new BuilderCollection.ActionEditor(rule.SearchServer(name), rule.SearchServer(index)));
            return answer;
        }

    }
}
