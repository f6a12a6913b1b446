/*
 * Keeps a fixed pool of assigner controls, one for each index in the RecordRelayIn range, and
 * hands contiguous banks of them to recorders. Each SelectionOptionsServerLayout owns one control;
 * ExitActivator swaps its pair, reassigns the control to the request's function or to no function,
 * and raises timerInstance outside its lock. ConnectionAttributeServerLayout rebuilds a
 * PartitionListServerLayout when maps change, or when a registration change touches a slot the
 * current configuration reports. AddinHelperServerLayout sizes banks from the sample rate and
 * renumbers recorders when the rate, a recorder number or the attached set changes, recording
 * which recorder owns each pool entry.
 */
using System;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
    /// <summary>
    /// One pool entry: an assigner control fixed to this entry's index, plus the pair currently
    /// routed through it and the request that last set it.
    /// </summary>
    internal sealed class SelectionOptionsServerLayout
    {
        /// <summary>
        /// Passed as the name of every entry's EventAssignerControl, so all controls share it.
        /// </summary>
        public const string nextPropStore = "RecordReturnIn";

        /// <summary>
        /// Builds one entry for each value from Min to Max inclusive; for example Min 1 and Max 4
        /// give a count of 4 and indices 1, 2, 3 and 4. The array is the pool's fixed order, so
        /// position k is not index k when Min is not 0.
        /// </summary>
        private static readonly SelectionOptionsServerLayout[] instances =
            Enumerable
                .Range(AssignerRegularityHelper.Min(PRIRORA.NetworkTypes.AssignerRegularity.RecordRelayIn),
                    AssignerRegularityHelper.Max(
                        PRIRORA.NetworkTypes.AssignerRegularity.RecordRelayIn) -
                    AssignerRegularityHelper.Min(PRIRORA.NetworkTypes.AssignerRegularity.RecordRelayIn) + 1)
                .Select(p => new SelectionOptionsServerLayout(p)).ToArray();

        /// <summary>
        /// Порядково-сериализует администрирование из <see cref="ExitActivator"/>.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Value taken from the range; exposed as DisableWindow and given to the control.
        /// </summary>
        private readonly int index;

        private readonly PRIRORA.AssignerLib.EventAssignerControl control;

        /// <summary>
        /// Request from the last accepted ExitActivator call; null until then, which makes
        /// ApplyAssignment choose NoFunction.
        /// </summary>
        private ClientInvokerServerLayout lastRequest;

        private ClientFactoryServerLayout pair;

        private SelectionOptionsServerLayout(int index)
        {
            this.index = index;
            this.control = new EventAssignerControl(nextPropStore, AssignerRegularity.RecordRelayIn,
                this.DisableWindow, 0);
            // lastRequest is still null here, so every new entry starts assigned to NoFunction.
            this.ApplyAssignment();
        }

        /// <summary>
        /// Number of pool entries.
        /// </summary>
        public static uint UncheckMethod => (uint) instances.Length;

        public static IEnumerable<SelectionOptionsServerLayout> GenerateDockingPane => instances;

        public int DisableWindow => this.index;

        public ClientFactoryServerLayout PathSendReturnComponentPair
        {
            get
            {
                return this.pair;
            }

            private set
            {
                this.pair = value;
            }
        }

        /// <summary>
        /// Callers pass the new pair and the request behind it; the control is reassigned under the
        /// lock, and listeners are told afterwards.
        /// </summary>
        public void ExitActivator(ClientInvokerServerLayout request, ClientFactoryServerLayout newPair)
        {
            DriveServerLayout changedArgs;
            lock (this.syncRoot)
            {
                // An equal pair returns with no reassignment and no event. A null current pair
                // never matches, so setting null over null still reassigns and raises the event.
                if (this.PathSendReturnComponentPair != null && this.PathSendReturnComponentPair.Equals(newPair))
                {
                    return;
                }

                this.lastRequest = request;
                changedArgs = new DriveServerLayout
                {
                    OldPathIO = this.PathSendReturnComponentPair,
                    NewPathIO = newPair
                };
                this.PathSendReturnComponentPair = newPair;
                // Reassigning inside the lock keeps the control's assignment in step with the pair
                // and lastRequest that a concurrent caller sees.
                this.ApplyAssignment();
            }

            // Raised after the lock is released, so a handler that calls back into ExitActivator
            // does not hold syncRoot while the event runs.
            this.OnPathChanged(changedArgs);
        }

        /// <summary>
        /// Routes the control by id to the function the last request deploys, at that function's
        /// location; with no request it assigns NoFunction.
        /// </summary>
        private void ApplyAssignment()
        {
            if (this.lastRequest != null)
            {
                NetworkFunctionId networkFunctionId = this.lastRequest.DeployIcon();
                Assigner.TheAssigner.AssignById(this.control, networkFunctionId, networkFunctionId.Location);
            }
            else
            {
                Assigner.TheAssigner.Assign(this.control, Assigner.TheAssigner.NoFunction);
            }
        }

        /// <summary>
        /// Forwards the value straight to this entry's control, without taking syncRoot.
        /// </summary>
        public void CleanAddin(SwitchValueEventArgs value)
        {
            this.control.Send(value);
        }

        public event EventHandler<DriveServerLayout> timerInstance;

        private void OnPathChanged(DriveServerLayout args)
        {
            // Copying the delegate first means an unsubscription between the null check and the
            // call cannot leave a null to invoke.
            var p = this.timerInstance;
            p?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Holds the current path-to-slot configuration and rebuilds it in reaction to converter and
    /// registration events.
    /// </summary>
    internal sealed class ConnectionAttributeServerLayout
    {
        private readonly AssemblyConverterServerLayout converter;

        private readonly object syncRoot = new object();

        private readonly EditorTableServerLayout editorTable;

        private PartitionListServerLayout partitionList;

        internal ConnectionAttributeServerLayout(EditorTableServerLayout editorTable)
        {
            this.editorTable = editorTable;
            this.converter = new AssemblyConverterServerLayout(editorTable.RehearsalPathsSpecifier);
            this.converter.wrapperDisposed +=
                this.OnMapsChanged;
            // Its activeManager event is what drives OnDomainRegistrationChanged.
            var directoryStation =
                new ToolboxManagerServerLayout(editorTable
                    .RehearsalPathsSpecifier);
            directoryStation.activeManager +=
                this.OnDomainRegistrationChanged;
            // Builds the first configuration; OnDomainRegistrationChanged dereferences
            // PathsConfiguration without a null check.
            this.RebuildPathToSlotAssignments();
        }

        public AssemblyConverterServerLayout DisconnectAspect => this.converter;

        private PartitionListServerLayout PathsConfiguration
        {
            get
            {
                return this.partitionList;
            }

            set
            {
                this.partitionList = value;
            }
        }

        /// <summary>
        /// Swaps in a freshly built configuration, tracing start and stop; a failure is traced and
        /// rethrown, and the old configuration then stays in place.
        /// </summary>
        private void RebuildPathToSlotAssignments()
        {
            EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                System.Diagnostics.TraceEventType.Start, 0,
                "RebuildPathToSlotAssignments");
            try
            {
                lock (this.syncRoot)
                {
                    // The new configuration is built before the previous one is disposed and
                    // replaced; all run under the lock so a concurrent registration check sees
                    // either the old or the new one.
                    var newConfiguration = new PartitionListServerLayout(this.editorTable);
                    // The null-conditional covers the first call, when there is nothing to
                    // dispose.
                    this.PathsConfiguration?.Dispose();
                    this.PathsConfiguration = newConfiguration;
                }
            }
            catch (Exception ex)
            {
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                    System.Diagnostics.TraceEventType.Error, 0, "RebuildPathToSlotAssignments encountered error: {0}",
                    ex.Message);
                throw;
            }
            finally
            {
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                    System.Diagnostics.TraceEventType.Stop, 0, "RebuildPathToSlotAssignments");
            }
        }

        private void OnMapsChanged(
            object sender,
            TemplateInfoServerLayout args)
        {
            // The check keeps SearchPartition formatting from running when Information tracing is
            // off.
            if (EmulatorHelperServerLayout.syncObjectCache.Switch
                .ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    0, "Handling changed maps of {0}.",
                    ToolboxOptionsServerLayout.SearchPartition<PRIRORA.NetworkTypes.AssignerRegularity>(
                        args.LoadPage, false, true));
            }

            // Every maps change rebuilds unconditionally, unlike registration changes, which are
            // filtered first.
            this.RebuildPathToSlotAssignments();
        }

        private void OnDomainRegistrationChanged(object sender,
            WindowOptionsServerLayout args)
        {
            EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                System.Diagnostics.TraceEventType.Information, 0,
                "Handling domain registration changes.");
            // Only addresses whose QualifiedTo, read as an int, is at least 3 are turned into
            // candidate slots.
            var array = (from ad in args.LoadPage
                where (int) ad.QualifiedTo >= 3
                select this.ToClientInvoker(ad)).ToArray();
            // With no candidates the handler returns without taking the lock.
            if (array.Length == 0)
            {
                return;
            }

            var flag = false;
            lock (this.syncRoot)
            {
                // Distinct relies on ClientInvokerServerLayout equality; Any stops at the first
                // slot the configuration reports.
                if (array.Distinct().Any(this.PathsConfiguration.QuoteReference))
                {
                    flag = true;
                }
            }

            if (flag)
            {
                // The rebuild runs outside this lock and takes syncRoot itself.
                this.RebuildPathToSlotAssignments();
            }
        }

        /// <summary>
        /// The regularity is looked up from host and subhost alone; the slot is carried separately
        /// in Regular.
        /// </summary>
        private ClientInvokerServerLayout ToClientInvoker(PRIRORA.SolraLor.Address address)
        {
            return new ClientInvokerServerLayout
            {
                Regularity =
                    this.editorTable.GetRegularityFromAddress(new PRIRORA.SolraLor.Address(address.HostID,
                        address.SubHost)),
                Regular = address.Slot
            };
        }
    }

    /// <summary>
    /// Maps each recorder's number to a bank of pool entries and keeps an owner table so that banks
    /// can be released and reclaimed.
    /// </summary>
    internal sealed class AddinHelperServerLayout
    {
        private readonly object syncRoot;

        /// <summary>
        /// Every pool entry is a key from construction onward, with null meaning free, so the
        /// indexer used in Renumber never meets a missing key.
        /// </summary>
        private readonly Dictionary<SelectionOptionsServerLayout, PageStreamServerLayout>
            owners;

        /// <summary>
        /// Bank size; 0 until the first UpdateStepDivisor call.
        /// </summary>
        private uint stepDivisor;

        public AddinHelperServerLayout(EditorTableServerLayout editorTable)
        {
            this.syncRoot = new object();

            var a =
                AddinHelperServerLayout.allSelections;

            this.owners = a.ToDictionary(
                drma => drma,
                drma => (PageStreamServerLayout) null);

            editorTable.filterInitialized +=
                this.OnSampleRateChanged;
            // Because stepDivisor starts at 0, a rate with a nonzero divisor triggers RenumberAll
            // here, before the loop below subscribes to existing recorders.
            this.UpdateStepDivisor(editorTable);

            foreach (var item in OutlineLayoutServerLayout.DisconnectAspect)
            {
                item.outputLength +=
                    this.OnRecorderNumberChanged;
            }

            OutlineLayoutServerLayout.syncObjectCache +=
                this
                    .OnRecorderAttached;
            OutlineLayoutServerLayout.activeManager +=
                this
                    .OnRecorderDetached;
        }

        /// <summary>
        /// Static initialisation runs before any constructor, so owners can take its keys from this
        /// copy of the pool order.
        /// </summary>
        private static readonly SelectionOptionsServerLayout[] allSelections =
            SelectionOptionsServerLayout.GenerateDockingPane.ToArray();

        private static readonly SelectionOptionsServerLayout[] emptySelections = new SelectionOptionsServerLayout[0];

        /// <summary>
        /// Any rate other than the two listed gives 0, which makes every nonzero recorder number
        /// map to an empty bank.
        /// </summary>
        private static uint GetStepDivisor(PRIRORA.NetworkTypes.SampleRate sampleRate)
        {
            switch (sampleRate)
            {
                case PRIRORA.NetworkTypes.SampleRate.StandardDefinition:
                    return 64u;
                case PRIRORA.NetworkTypes.SampleRate.HighDefinition:
                    return 32u;
                default:
                    return 0u;
            }
        }

        private void UpdateStepDivisor(EditorTableServerLayout editorTable)
        {
            this.StepDivisor = AddinHelperServerLayout.GetStepDivisor(editorTable.GenerateDockingPane);
        }

        private uint StepDivisor
        {
            get
            {
                return this.stepDivisor;
            }

            // An unchanged value does nothing; a changed one renumbers every recorder at the new
            // size.
            set
            {
                if (this.stepDivisor == value)
                {
                    return;
                }

                this.stepDivisor = value;
                this.RenumberAll();
            }
        }

        /// <summary>
        /// A failure for one recorder is traced and the loop moves on to the rest.
        /// </summary>
        private void RenumberAll()
        {
            foreach (var item in OutlineLayoutServerLayout.DisconnectAspect)
            {
                try
                {
                    this.Renumber(item);
                }
                catch (Exception ex)
                {
                    EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                        System.Diagnostics.TraceEventType.Error, 0,
                        "Error renumbering recorder: {0}.", ex.Message);
                }
            }
        }

        /// <summary>
        /// Gives the recorder the bank for its current number and moves ownership from its old bank
        /// to the new one.
        /// </summary>
        private void Renumber(PageStreamServerLayout recorder)
        {
            lock (this.syncRoot)
            {
                var array =
                    recorder.InsertSymbol.UncheckMethod;
                var text = this.GetSelections(recorder.ExitActivator);
                // A renumber is skipped when the recorder already holds a non-empty bank of the
                // same length starting at the same pool index and still owns it, since that is the
                // same bank.
                if (array.Length > 0 && array.Length == text.Length &&
                    array[0].DisableWindow == text[0].DisableWindow &&
                    array.All(s => this.owners[s] == recorder))
                {
                    return;
                }
                // Releases only those old entries still owned by this recorder, so entries another
                // recorder has taken keep their owner; entries in both banks end up owned here
                // again.
                recorder.InsertSymbol.UncheckMethod = text;
                var array2 = array;
                foreach (var item in array2)
                {
                    if (this.owners[item] == recorder)
                    {
                        this.owners[item] = null;
                    }
                }

                var array3 = text;
                foreach (var item2 in array3)
                {
                    this.owners[item2] = recorder;
                }
            }
        }

        /// <summary>
        /// Frees every entry in the recorder's current bank without checking the owner, and leaves
        /// the recorder's own array unchanged.
        /// </summary>
        private void ClearNumbering(PageStreamServerLayout recorder)
        {
            lock (this.syncRoot)
            {
                SelectionOptionsServerLayout[] array =
                    recorder.InsertSymbol.UncheckMethod;
                foreach (var item in array)
                {
                    this.owners[item] = null;
                }
            }
        }

        /// <summary>
        /// Number 0 means no bank. Otherwise bank n starts at (n-1) times the divisor; at
        /// HighDefinition (32), number 3 copies pool positions 64 to 95.
        /// </summary>
        private SelectionOptionsServerLayout[] GetSelections(int number)
        {
            if (number == 0)
            {
                return AddinHelperServerLayout.emptySelections;
            }

            // int times uint is computed as long, so the offset is not truncated to 32 bits.
            var num = (long) ((number - 1) * this.StepDivisor);
            var array =
                new SelectionOptionsServerLayout[this.StepDivisor];
            // Array.Copy throws when the bank runs past the end of the pool or the offset is
            // negative; every caller traces and absorbs that.
            Array.Copy(AddinHelperServerLayout.allSelections, num, array, 0L, this.StepDivisor);
            return array;
        }

        /// <summary>
        /// The sender must be an EditorTableServerLayout, or the cast throws.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs args)
        {
            this.UpdateStepDivisor((EditorTableServerLayout) sender);
        }

        private void OnRecorderAttached(object sender,
            ControlTypeServerLayout args)
        {
            try
            {
                var recorder = args.LoadPage;
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                    System.Diagnostics.TraceEventType.Information, 0,
                    "Recorder \"{0}\" attached.", recorder);
                // Subscribing before the first renumber lets later number changes reach this
                // recorder.
                recorder.outputLength +=
                    this.OnRecorderNumberChanged;
                this.Renumber(recorder);
            }
            catch (Exception ex)
            {
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                    System.Diagnostics.TraceEventType.Error, 0,
                    "Error handling attachment of recorder: {0}.", ex.Message);
            }
        }

        private void OnRecorderDetached(object sender,
            ControlTypeServerLayout args)
        {
            try
            {
                var recorder = args.LoadPage;
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                    System.Diagnostics.TraceEventType.Information, 0,
                    "Recorder \"{0}\" detached.", recorder);
                // Unsubscribing first stops later number changes from reclaiming entries for a
                // detached recorder.
                recorder.outputLength -=
                    this.OnRecorderNumberChanged;
                this.ClearNumbering(recorder);
            }
            catch (Exception ex)
            {
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                    System.Diagnostics.TraceEventType.Error, 0,
                    "Error handling detachment of recorder: {0}.", ex.Message);
            }
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs args)
        {
            try
            {
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    0, "Got \"recorder number changed\" {0}.", args);
                // The sender is cast to the recorder whose number changed.
                this.Renumber((PageStreamServerLayout) sender);
            }
            catch (Exception ex)
            {
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
                    System.Diagnostics.TraceEventType.Error, 0,
                    "Error handling Recorder number change: {0}.", ex.Message);
            }
        }
    }

    public interface DeploymentQueueServerLayout
    {
        bool DisableWindow { get; }
    }

    /// <summary>
    /// Per-regularity queries, the set of regularities, and a change event.
    /// </summary>
    public interface DeviceListServerLayout
    {
        IEnumerable<int> QuoteReference(PRIRORA.NetworkTypes.AssignerRegularity regularity);

        IEnumerable<PRIRORA.NetworkTypes.AssignerRegularity> UncheckMethod { get; }

        PRIRORA.SolraLor.Domains.SubHost DisconnectAspect(PRIRORA.NetworkTypes.AssignerRegularity regularity);

        event EventHandler<SolutionLoaderServerLayout> activeManager;
    }

    /// <summary>
    /// Implementers are disposable and expose a subhost with two domain sequences.
    /// </summary>
    public interface EditorSerializerServerLayout : IDisposable
    {
        PRIRORA.SolraLor.Domains.SubHost DeployDockingPane { get; }

        IEnumerable<PRIRORA.SolraLor.Domains.Domain> ShowFunction { get; }

        IEnumerable<PRIRORA.SolraLor.Domains.Domain> EditBookmark { get; }
    }
}
