/*
 * Wires rehearse-mode support into the assigner framework. A shared exported part hands its
 * imported registry and factory to a static setup call. AssemblyEventArgsRegistryTree walks every
 * path of each regularity, finds the slot nested under that regularity's sub-host, pairs the
 * slot's record send and return sub-domains, and gives each pair to the next resource in a fixed
 * enumeration, clearing any resources left over. Two output functions report whether any recorder
 * is rehearsing and which recorder numbers are free, while two holders bind to one recorder at a
 * time, mirroring its number or rehearse flag and writing changes back on hardware update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;

namespace RehearseMode
{
    /// <summary>
    /// The Shared creation policy makes the composition container build one instance, so the setup
    /// call in the constructor runs once per container.
    /// </summary>
    [System.ComponentModel.Composition.Export]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal class AssistantRegistryTree : SymbolContextStubLoader
    {
        [System.ComponentModel.Composition.ImportingConstructor]
        AssistantRegistryTree([System.ComponentModel.Composition.Import] SymbolDictionaryRegistryTree registry, [System.ComponentModel.Composition.Import] RoutingEngine.TeltanexFactoryRegistryTree factory)
        {
            // The instance keeps nothing itself; its only job is to pass both imported parts to
            // the static setup call when composition creates it.
            EditorSetRegistryTree.QuoteOptions(registry, factory);
        }
    }

    /// <summary>
    /// All assignment happens inside the constructor; afterwards the object only answers which
    /// paths were mapped to a slot, through LoadControl.
    /// </summary>
    internal sealed class AssemblyEventArgsRegistryTree : IDisposable
    {
        private readonly SymbolDictionaryRegistryTree context;
        /// <summary>
        /// One enumerator is shared by all paths, so resources are handed out in enumeration order
        /// across regularities, one per send/return pair.
        /// </summary>
        private readonly IEnumerator<DeploymentRegistryTree> resources;
        /// <summary>
        /// Paths that resolved to a slot, whether or not the slot had usable record IO.
        /// </summary>
        private readonly HashSet<AssemblySetRegistryTree> assigned = new HashSet<AssemblySetRegistryTree>();
        
        public AssemblyEventArgsRegistryTree(SymbolDictionaryRegistryTree context)
        {
            this.context = context;
            this.resources = DeploymentRegistryTree.DisconnectDialog.GetEnumerator();

            var failed = false;
            // Regularities are handled in the order given, and the loop stops at the first one
            // whose paths ran out of resources.
            foreach (var regularity in context.RehearsalPathsSpecifier.QuoteOptions)
            {
                if (!ConfigurePathsOfRegularity(regularity))
                {
                    failed = true;
                    break;
                }
            }
            // When every path fit, each resource not yet handed out gets LoadWindow(null, null),
            // so none keeps an earlier assignment; after a failure the enumerator is already past
            // its end, so this step is skipped.
            if (!failed) while (this.resources.MoveNext()) this.resources.Current.LoadWindow(null, null);

            // The assignment methods read this field, so they can only be used while the
            // constructor runs.
            this.resources = null;
        }

        /// <summary>
        /// Returns false as soon as one path of the regularity exhausts the resources. A missing
        /// sub-host throws ArgumentException, which escapes the constructor; the finally block
        /// still writes the Stop trace.
        /// </summary>
        private bool ConfigurePathsOfRegularity(AssignerRegularity regularity)
        {
            EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", regularity);
            try
            {
                var subHost = this.context.RehearsalPathsSpecifier.InsertPane(regularity);
                if (subHost == null) throw new ArgumentException("No sub-host", "regularity");
                var address = ((Domain)subHost).Address;
                // All short-circuits over the lazily built sequence, so paths are taken in order
                // and any path after the first failure is neither marked nor given resources.
                return this.context.RehearsalPathsSpecifier.LoadControl(regularity).Select(p => new AssemblySetRegistryTree { Regularity = regularity, Regular = p, Location = this.context.AssignerFunctionLocation }).All(p => this.AssignPathComponentsToRehearsalSlots(address, p));
            }
            finally
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", regularity);
            }
        }

        /// <summary>
        /// Returns false only when the resources run out. A path with no slot, or a slot without a
        /// complete record send/return pair, counts as success and uses no resource.
        /// </summary>
        private bool AssignPathComponentsToRehearsalSlots(Address hostAddress, AssemblySetRegistryTree path)
        {
            // The slot sits one level under the host, with the path number narrowed to ushort as
            // its first index and 0 as its second.
            var slotAddress = hostAddress.CreateNested((ushort)path.Regular, 0);

            var slot = EditorSetRegistryTree.SplitStore.GetDomain(slotAddress) as Slot;
            if (slot == null)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.", path);
                return true;
            }
            EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".", path, slot);
            // The path is marked before its components are looked at, so a slot without record IO
            // still shows as assigned in LoadControl.
            this.MarkAssigned(path);

            var components = slot.SplitStore();
            if (components == null) return true;

            // Each pair takes exactly one resource; for example, a slot with four pairs takes the
            // next four resources, and if only two remain the first two pairs are loaded before
            // false is returned.
            foreach (var component in components)
            {
                if (!this.resources.MoveNext())
                {
                    EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Information, 0, "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.", path);
                    return false;
                }
                this.resources.Current.LoadWindow(path, component);
            }
            return true;
        }

        private void MarkAssigned(AssemblySetRegistryTree path)
        {
            // A path reached twice throws rather than claiming resources again; which paths count
            // as the same is decided by AssemblySetRegistryTree's equality.
            if (this.assigned.Contains(path)) throw new InvalidOperationException(string.Format("{0} has already been added", path));
            this.assigned.Add(path);
        }

        /// <summary>
        /// Matches on Regularity and Regular alone, so the Location carried by the query has no
        /// effect.
        /// </summary>
        public bool LoadControl(AssemblySetRegistryTree path)
        {
            return this.assigned.Any(p => p.Regularity == path.Regularity && p.Regular == path.Regular);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The assigned set is the only state released here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.assigned.Clear();
            }
        }
    }

    /// <summary>
    /// Extension helpers that locate a slot's record send and return IO domains and pair their
    /// sub-domain addresses by position.
    /// </summary>
    internal static class DirectorySetRegistryTree
    {
        /// <summary>
        /// The tags are matched as case-sensitive substrings of domain names, so a name such as
        /// "RecordSend" passes both the record and the send test.
        /// </summary>
        const string RecordTag = "Record";
        const string SendTag = "Send";
        const string ReturnTag = "Return";

        /// <summary>
        /// Returns null when the slot lacks a record send or return IO, or when either has no
        /// sub-domains; differing counts throw instead.
        /// </summary>
        public static DriveQueueRegistryTree[] SplitStore(this Slot slot)
        {
            Io send, ret;
            if (!GetPathSendAndReturnIO(slot, out send, out ret)) return null;
            return PairComponents(send, ret);
        }

        private static Domain[] GetSubDomains(this Domain domain)
        {
            return EditorSetRegistryTree.SplitStore.GetSubDomains(domain.Address, 0, 0);
        }

        private static bool GetPathSendAndReturnIO(Slot slot, out Io send, out Io ret)
        {
            EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\").", slot);
            send = ret = null;

            // Send and return are searched only among sub-domains whose names contain the record
            // tag; if none contain it the slot has no record IO.
            var records = GetSubDomains(slot).Where(u => u.Name.Contains(RecordTag)).ToArray();
            if (records.Length == 0) return false;

            // FirstOrDefault takes the first name match before the Io cast, so if that domain is
            // not an Io the slot is rejected even when a later match is one.
            send = records.FirstOrDefault(u => u.Name.Contains(SendTag)) as Io;
            if (send == null)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record send.", slot);
                return false;
            }

            ret = records.FirstOrDefault(u => u.Name.Contains(ReturnTag)) as Io;
            if (ret == null)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record return.", slot);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both sides must have at least one sub-domain and the same count, or no pairs are
        /// produced.
        /// </summary>
        private static DriveQueueRegistryTree[] PairComponents(Io send, Io ret)
        {
            var sendAddresses = GetSubDomains(send).Select(p => p.Address).ToArray();
            if (sendAddresses.Length == 0) return null;

            var returnAddresses = GetSubDomains(ret).Select(p => p.Address).ToArray();
            if (returnAddresses.Length == 0) return null;

            if (sendAddresses.Length != returnAddresses.Length)
            {
                throw new InvalidOperationException(string.Format("Mismatched component counts: {0} in send whereas {1} in return.", sendAddresses.Length, returnAddresses.Length));
            }

            // Pairs by position, sends becoming Output and returns Input: sends [S0, S1] with
            // returns [R0, R1] give {S0→R0} and {S1→R1}.
            return sendAddresses.Zip(returnAddresses, (p, q) => new DriveQueueRegistryTree { Output = p, Input = q }).ToArray();
        }
    }

    /// <summary>
    /// Output-only LED function that shows On while at least one recorder reports SortForm as true.
    /// </summary>
    public sealed class PartitionDesignerRegistryTree : AssignerFunction
    {
        private bool anyInRehearseMode;
        internal PartitionDesignerRegistryTree()
            : base("AnyRecorderInRehearseMode", AssignerRegularity.Output, 0, 0, DisplayAs.Rendering, null, InputValidity.None, OutputValidity.VariableString, DisplayUnits.None, LedColourType.RedGreen, true)
        {
            this.AddLegends(new[] { "RM", "Any Rehearse Mode" });

            // Attach and detach events keep the rehearse-mode subscription in step with the set of
            // recorders.
            MethodEventArgsRegistryTree.cancelInitialized += this.OnRecorderAttached;
            MethodEventArgsRegistryTree.parentVersion += this.OnRecorderDetached;

            // Recorders attached before this function was built are subscribed here.
            foreach (var recorder in MethodEventArgsRegistryTree.QuoteOptions)
                recorder.categoryEnabled += this.OnRehearseModeChanged;

            // Sets the LED from the current recorders before any event arrives.
            this.UpdateRehearseState();
        }

        /// <summary>
        /// Errors are caught and traced so a failure here does not reach whatever raised the attach
        /// event.
        /// </summary>
        private void OnRecorderAttached(object sender, OutlineScopeRegistryTree e)
        {
            try
            {
                var recorder = e.TestStream;
                recorder.categoryEnabled += this.OnRehearseModeChanged;
                this.UpdateRehearseState();
            }
            catch (Exception ex)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "Error handling attachment of recorder: {0}", ex.Message);
            }
        }

        private void OnRecorderDetached(object sender, OutlineScopeRegistryTree e)
        {
            try
            {
                var recorder = e.TestStream;
                recorder.categoryEnabled -= this.OnRehearseModeChanged;
                this.UpdateRehearseState();
            }
            catch (Exception ex)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "Error handling detachment of recorder: {0}", ex.Message);
            }
        }

        private void OnRehearseModeChanged(object sender, EventArgs e)
        {
            try
            {
                this.UpdateRehearseState();
            }
            catch (Exception ex)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "Error handling Rehearse Mode change of recorder: {0}", ex.Message);
            }
        }

        private void UpdateRehearseState()
        {
            var recorders = MethodEventArgsRegistryTree.QuoteOptions;
            // The state is recomputed over every recorder on each change rather than from the
            // sender alone, so attach, detach and mode changes all end in the same result.
            this.anyInRehearseMode = recorders.Any(p => p.SortForm);
            this.SendToDisplays(this.anyInRehearseMode ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Output-only: incoming values are ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }

    /// <summary>
    /// Output function listing the recorder numbers from the number source that no recorder
    /// currently uses.
    /// </summary>
    internal sealed class FileListRegistryTree : AssignerFunction
    {
        private readonly EditorResolverRegistryTree numberSource;

        public FileListRegistryTree(EditorResolverRegistryTree numberSource)
            : base("AvailableRecorderNumbers", AssignerRegularity.Output, 0, 0, DisplayAs.StringArray, null, InputValidity.None, OutputValidity.VariableString, DisplayUnits.None, LedColourType.RedGreen, true)
        {
            this.numberSource = numberSource;

            // Both recorder changes and number-source changes refresh the list, so it follows
            // either side.
            MethodEventArgsRegistryTree.userDataID += this.OnRecordersChanged;
            numberSource.fontHandleAndcancelInitialized += this.OnNumbersChanged;

            this.UpdateAvailableNumbers();
        }

        private void OnRecordersChanged(object sender, EventArgs e)
        {
            this.UpdateAvailableNumbers();
        }

        private void OnNumbersChanged(object sender, PRIRORA.NetworkTypes.IntListValueEventArgs e)
        {
            this.UpdateAvailableNumbers();
        }

        private void UpdateAvailableNumbers()
        {
            var allNumbers = this.numberSource.EditConditionAndTestStream;
            var usedNumbers = MethodEventArgsRegistryTree.NavigateSolution.Select(recorder => recorder.LoadWindow);
            // Except returns distinct values in source order: all numbers [1, 2, 3, 4] with used
            // [2, 4] give [1, 3].
            var available = allNumbers.Except(usedNumbers).ToList();
            this.SendToDisplays(new PRIRORA.NetworkTypes.IntListValueEventArgs(available));
        }

        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
        }
    }

    /// <summary>
    /// Holds the number of at most one attached recorder and keeps both sides in step: recorder
    /// changes update the value, and hardware updates write the value back.
    /// </summary>
    public class ProjectServiceRegistryTree : EditorScopeRegistryTree
    {
        const int LowerLimit = 0;
        const int DefaultValue = 0;
        /// <summary>
        /// The value range passed to the base constructor runs from 0 to 8.
        /// </summary>
        const int UpperLimit = 8;

        PartitionAttributeRegistryTree attachedRecorder;
        readonly Object recorderLock = new Object();

        public ProjectServiceRegistryTree(FunctionId functionId) :
            base(new RealValueEventArgs(0), LowerLimit, UpperLimit, double.NaN, double.NaN)
        {
            this.PrintFunction(new ComponentEditorRegistryTree(functionId, DisplayAs.RangeHexByte, Legends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0d, DisplayUnits.None),
                new ClientStreamRegistryTree(this, default(GenericStorageProjectItemType)),
                new ToolboxOptionsRegistryTree(this));
            // Input stays invalid until a recorder is attached.
            this.GenericAssignerFunction.SetInputValidity(InputValidity.None, true);
        }

        static readonly string[] Legends = new[] { "RecN", "Recorder num", "Recorder number" };

        public PartitionAttributeRegistryTree CopyRegistry
        {
            get { lock (this.recorderLock) { return this.attachedRecorder; } }
            // Assigning the same recorder does nothing. Detaching unsubscribes, resets the value
            // to 0 and marks input invalid; attaching subscribes, marks input valid and then
            // pushes the recorder's current number. Both run under the lock, so replacing one
            // recorder with another performs both steps in turn.
            set
            {
                lock (this.recorderLock)
                {
                    if (ReferenceEquals(this.attachedRecorder, value)) return;

                    if (this.attachedRecorder != null)
                    {
                        this.attachedRecorder.containerCollection -= this.OnRecorderNumberChanged;
                        this.attachedRecorder = null;

                        this.ProcessForm(new RealValueEventArgs(0), false);
                        this.GenericAssignerFunction.SetInputValidity(InputValidity.None, true);
                    }

                    if (value != null)
                    {
                        this.attachedRecorder = value;
                        this.attachedRecorder.containerCollection += this.OnRecorderNumberChanged;
                        this.GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
                        this.ProcessForm(new RealValueEventArgs(this.attachedRecorder.LoadWindow), false);
                    }
                }
            }
        }

        /// <summary>
        /// The new value is read from the sending recorder rather than from the event arguments.
        /// </summary>
        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            var recorder = sender as PartitionAttributeRegistryTree;
            this.ProcessForm(new RealValueEventArgs(recorder.LoadWindow), false);
        }

        /// <summary>
        /// The recorder is read once through the locked getter; with none attached the held value
        /// is not written anywhere.
        /// </summary>
        protected override void UpdateHardware()
        {
            var recorder = this.CopyRegistry;
            if (recorder != null)
                recorder.LoadWindow = (int)this.ExitCondition;
        }
    }

    /// <summary>
    /// Same binding pattern as ProjectServiceRegistryTree, applied to a recorder's rehearse flag
    /// (SortForm) instead of its number.
    /// </summary>
    public class FormStackRegistryTree : TemplateStackRegistryTree
    {
        const bool InitialState = false;

        PartitionAttributeRegistryTree attachedRecorder;
        readonly Object recorderLock = new Object();

        public FormStackRegistryTree(FunctionId functionId) :
            base(new BoolValueEventArgs(InitialState))
        {
            this.PrintFunction(new ControlTypeRegistryTree(functionId, FormStackRegistryTree.Legends, this),
                new ClientStreamRegistryTree(this, default(GenericStorageProjectItemType)),
                new ToolboxOptionsRegistryTree(this));

            this.GenericAssignerFunction.SetInputValidity(InputValidity.None, true);
        }

        static readonly string[] Legends = new[] { "Rhrs", "Rehearse", "Rehearse mode engaged" };

        public PartitionAttributeRegistryTree CopyRegistry
        {
            get { lock (this.recorderLock) { return this.attachedRecorder; } }
            set
            {
                lock (this.recorderLock)
                {
                    if (ReferenceEquals(this.attachedRecorder, value)) return;

                    // Detaching restores the initial false state and invalid input before any new
                    // recorder is attached.
                    if (this.attachedRecorder != null)
                    {
                        this.attachedRecorder.categoryEnabled -= this.OnRehearseModeChanged;
                        this.attachedRecorder = null;

                        this.ProcessForm(new BoolValueEventArgs(InitialState), false);
                        this.GenericAssignerFunction.SetInputValidity(InputValidity.None, true);
                    }

                    if (value != null)
                    {
                        this.attachedRecorder = value;
                        this.attachedRecorder.categoryEnabled += this.OnRehearseModeChanged;
                        this.GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
                        // Validity is set before the recorder's flag is pushed, matching the order
                        // used for the recorder number.
                        this.ProcessForm(new BoolValueEventArgs(this.attachedRecorder.SortForm), false);
                    }
                }
            }
        }

        /// <summary>
        /// The flag is read from the sending recorder rather than from the event arguments.
        /// </summary>
        private void OnRehearseModeChanged(object sender, BoolValueEventArgs e)
        {
            var recorder = sender as PartitionAttributeRegistryTree;
            this.ProcessForm(new BoolValueEventArgs(recorder.SortForm), false);
        }

        /// <summary>
        /// Writes the held boolean back to the attached recorder's SortForm; with no recorder
        /// attached the write is skipped.
        /// </summary>
        protected override void UpdateHardware()
        {
            var recorder = this.CopyRegistry;
            if (recorder != null)
                recorder.SortForm = this.NavigateLine.BoolValue;
        }
    }
}
