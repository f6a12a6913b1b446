/*
 * Keeps a two-way index of digital routes between GroupService sources and ActionEventArgs inputs,
 * and applies each change to the endpoints themselves. PageContext owns the shared lists that
 * addresses are resolved against. BuilderLoader records each route in inputsBySource (source and
 * leg to a set of inputs) and in sourcesByInput (input and number to one source and leg), and
 * keeps both sides in step when a route is made or cleared. It also updates them when the base
 * class hands an endpoint to DisableWindow or ExitActivator. The ReferenceSettings extensions turn
 * Address values into endpoints before calling AttachNode or InsertSymbol. When a source reports a
 * new output slot, every input recorded under that leg is routed again.
 */
namespace DspIO
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using Utils;
    
    /// <summary>
    /// One shared instance per container, built for digital signals. BuilderLoader reaches it as
    /// EditDrive and resolves addresses against its two lists.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class PageContext : MethodSettingsServerLayout<GroupService, ActionEventArgs>
    {
        private readonly DomainsManager domainsManager;

        private readonly TreeNodeListServerLayout<GroupService> dspSources;
        private readonly TreeNodeListServerLayout<ActionEventArgs> dspInputs;

        [ImportingConstructor]
        private PageContext([Import] DomainsManager domainsManager) : base(Signals.Digital)
        {
            this.domainsManager = domainsManager;

            // Both lists are built on the same DomainsManager that the class also exposes through
            // UncheckMethod.
            dspSources = new TreeNodeListServerLayout<GroupService>(domainsManager);
            dspInputs = new TreeNodeListServerLayout<ActionEventArgs>(domainsManager);
        }

        internal DomainsManager UncheckMethod
        {
            get
            {
                return domainsManager;
            }
        }

        public override TreeNodeListServerLayout<GroupService> DisconnectAspect
        {
            get
            {
                return dspSources;
            }
        }

        public override TreeNodeListServerLayout<ActionEventArgs> QuoteReference
        {
            get
            {
                return dspInputs;
            }
        }

        /// <summary>
        /// The ComponentHelper is created only for what its constructor does with this context and
        /// the writer; no reference to it is kept.
        /// </summary>
        public void GenerateDockingPane(PartitionSerializer writer)
        {
            new ComponentHelper(this, writer);
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class BuilderLoader : ActionDesignerServerLayout<GroupService, ActionEventArgs>
    {
        /// <summary>
        /// Keyed by input and then by input number; each entry holds the single source and leg that
        /// feeds that number.
        /// </summary>
        private readonly TemplateAttributeServerLayout<ActionEventArgs, FormQueueServerLayout<GroupService>> sourcesByInput =
            new TemplateAttributeServerLayout<ActionEventArgs, FormQueueServerLayout<GroupService>>();

        /// <summary>
        /// Keyed by source and then by leg; each entry is the set of input pairs that leg feeds, so
        /// one leg can feed many inputs.
        /// </summary>
        private readonly TemplateAttributeServerLayout<GroupService, TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>>> inputsBySource =
            new TemplateAttributeServerLayout<GroupService, TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>>>();

        [ImportingConstructor]
        public BuilderLoader(
            PageContext resourceProvider,
            TemplateListServerLayout resourceController,
            PathInfoServerLayout highAvailabilityConfig) : base(resourceProvider, resourceController)
        {
            RegisterCommands(highAvailabilityConfig.CmdLevel);
        }

        protected override SeverityTraceSource UncheckMethod
        {
            get { return DomainConverter.nextPropStore; }
        }

        protected override void GenerateDockingPane(GroupService gs)
        {
            // Base handling runs first. The source is then subscribed, so its slot changes reach
            // OnOutputSlotChanged until DisableWindow detaches the same handler.
            base.GenerateDockingPane(gs);

            gs.containerCache += OnOutputSlotChanged;
        }

        protected override void DisableWindow(GroupService gs)
        {
            base.DisableWindow(gs);

            gs.containerCache -= OnOutputSlotChanged;

            Dictionary<int, TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>>> map = inputsBySource.SearchPartition(gs);
            if (map != null)
            {
                // Every input fed by any leg of this source loses its sourcesByInput entry. Once
                // the source's own entry is removed below, no input still points at it.
                foreach (FormQueueServerLayout<ActionEventArgs> input in ToolboxOptionsServerLayout.LoadPage(map.SelectMany(SelectInputs)))
                {
                    sourcesByInput.PrintStub(input.RegisterStore, input.ReduceEmulator);
                }
            }

            inputsBySource.PrintStub(gs);
        }

        protected override void ExitActivator(ActionEventArgs action)
        {
            base.ExitActivator(action);

            // Each number on this input may be fed by a different source leg. The loop takes the
            // input out of each such leg's set.
            Dictionary<int, FormQueueServerLayout<GroupService>> sources = sourcesByInput.SearchPartition(action);

            if (sources != null)
            {
                foreach (KeyValuePair<int, FormQueueServerLayout<GroupService>> kvp in sources)
                {
                    int inNum = kvp.Key;
                    FormQueueServerLayout<GroupService> target = kvp.Value;

                    TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>> dspOutputs = inputsBySource.SearchPartition(target.RegisterStore, target.ReduceEmulator);

                    dspOutputs.Remove(new FormQueueServerLayout<ActionEventArgs>(action, inNum));

                    // As with every change to inputsBySource, the edited set is written back with
                    // DeployIcon.
                    inputsBySource.DeployIcon(target.RegisterStore, target.ReduceEmulator, dspOutputs);
                }
            }

            // The input's whole entry is dropped only after the reverse links that were found
            // through it have been removed.
            sourcesByInput.PrintStub(action);
        }

        /// <summary>
        /// e.SearchPartition is the leg that moved and e.DeployIcon is its new slot. Each input fed
        /// by that leg is routed again with CloseView; for example, if leg 1 moves to slot 12,
        /// input pair (X, 3) gets CloseView(12, 3). The index is not changed, because the same leg
        /// still feeds the same inputs.
        /// </summary>
        private void OnOutputSlotChanged(object sender, ProcessLoader e)
        {
            var dspSource = sender as GroupService;

            DomainConverter.nextPropStore.TraceEvent(TraceEventType.Verbose, 0,
                "Advised that DSP source {0} [leg {1}] output slot is now {2}", dspSource, e.SearchPartition, e.DeployIcon);
            
            using (ToolboxHelperServerLayout.EnablePane(AttachContext))
            {
                TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>> inputs = inputsBySource.SearchPartition(dspSource, e.SearchPartition);

                if (inputs != null)
                {
                    foreach (FormQueueServerLayout<ActionEventArgs> input in inputs)
                    {
                        ActionEventArgs dspInput = input.RegisterStore;
                            
                        DomainConverter.nextPropStore.TraceEvent(TraceEventType.Verbose, 0,
                            "Remaking route from slot {0} into {1}", e.DeployIcon, input);
                        dspInput.CloseView(e.DeployIcon, input.ReduceEmulator);
                    }
                }
            }
        }

        internal Result AttachNode(FormQueueServerLayout<GroupService> key, FormQueueServerLayout<ActionEventArgs> value)
        {
            int inNum;
            if (!key.RegisterStore.ProcessNode(out inNum, key.ReduceEmulator))
            {
                DomainConverter.nextPropStore.TraceEvent(TraceEventType.Error, 0, "Failed to recover DSP output slot of {0}.", key);
                return Result.InvalidDspOutput;
            }
            
            using (ToolboxHelperServerLayout.LoadPage(AttachContext))
            {
                if (!value.RegisterStore.CloseView(inNum, value.ReduceEmulator))
                {
                    DomainConverter.nextPropStore.TraceEvent(TraceEventType.Error, 0, "Failed to route DSP slot {0} into '{1}'.", inNum, value);
                    return Result.RouteFailed;
                }

                DomainConverter.nextPropStore.TraceEvent(TraceEventType.Information, 0, "Made DSP route from '{0}' to '{1}'.", key, value);

                TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>> inputs = inputsBySource.SearchPartition(key.RegisterStore, key.ReduceEmulator);

                // On the first route from this leg a new set holds just the value. The Contains
                // check keeps a repeated route from listing the input twice.
                if (inputs == null)
                {
                    inputs = new TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>> { value };
                }
                else if (!inputs.Contains(value))
                {
                    inputs.Add(value);
                }
                
                // The set is stored back whether it is new or already existed.
                inputsBySource.DeployIcon(key.RegisterStore, key.ReduceEmulator, inputs);

                // An input number has only one source. If a different source, or another leg of
                // the same source, fed it before, the input is taken out of that old leg's set.
                FormQueueServerLayout<GroupService> existing = sourcesByInput.SearchPartition(value.RegisterStore, value.ReduceEmulator);
                if (existing != null && existing.RegisterStore != null &&
                    (!ReferenceEquals(existing.RegisterStore, key.RegisterStore) || existing.ReduceEmulator != key.ReduceEmulator))
                {
                    TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>> oldDspInputs =
                        inputsBySource.SearchPartition(existing.RegisterStore, existing.ReduceEmulator);

                    // The earlier source differs from the one now routed, so the value that was
                    // just added is kept.
                    oldDspInputs.Remove(value);
                    
                    inputsBySource.DeployIcon(existing.RegisterStore, existing.ReduceEmulator, oldDspInputs);
                }

                // Replaces any earlier source recorded for this input number.
                sourcesByInput.DeployIcon(value.RegisterStore, value.ReduceEmulator, key);
            }
            return Result.Success;
        }

        /// <summary>
        /// Clears the route into one input number. DisposeConfig is called only when the number is
        /// below dspInput.ToggleActivity(): number 3 with a value of 8 is cleared, while number 9
        /// is skipped. A failed clear is traced; the indexes are still cleaned and Success is
        /// returned.
        /// </summary>
        internal Result InsertSymbol(FormQueueServerLayout<ActionEventArgs> value)
        {
            ActionEventArgs dspInput = value.RegisterStore;

            using (ToolboxHelperServerLayout.LoadPage(AttachContext))
            {
                if (value.ReduceEmulator < dspInput.ToggleActivity() && !dspInput.DisposeConfig(value.ReduceEmulator))
                {
                    DomainConverter.nextPropStore.TraceEvent(TraceEventType.Error, 0, "Failed to clear route into '{0}'.", value);
                }
                
                // The source is read before its entry is removed, because it is needed to find the
                // set that still lists this input.
                FormQueueServerLayout<GroupService> source = sourcesByInput.SearchPartition(dspInput, value.ReduceEmulator);

                sourcesByInput.PrintStub(dspInput, value.ReduceEmulator);

                if (source != null)
                {
                    TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>> dspInputs = inputsBySource.SearchPartition(source.RegisterStore, source.ReduceEmulator);
                    if (dspInputs != null)
                    {
                        dspInputs.Remove(value);
                        inputsBySource.DeployIcon(source.RegisterStore, source.ReduceEmulator, dspInputs);
                    }
                }

                DomainConverter.nextPropStore.TraceEvent(TraceEventType.Verbose, 0, 
                    "Unmade DSP route from '{0}' to '{1}' .", source, value);
            }
            return Result.Success;
        }

        /// <summary>
        /// Returns null when the source is not in PageContext's source list. A known source with no
        /// routes gives an empty map; otherwise the result is the per-leg map that inputsBySource
        /// returns.
        /// </summary>
        internal Dictionary<int, TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>>> CheckMenuItem(GroupService singleInDspService)
        {
            using (ToolboxHelperServerLayout.EnablePane(AttachContext))
            {
                if (!EditDrive.DisconnectAspect.GenerateDockingPane(singleInDspService))
                {
                    return null;
                }

                return inputsBySource.LoadPage(singleInDspService) ? inputsBySource.SearchPartition(singleInDspService) : new Dictionary<int, TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>>>();
            }
        }

        /// <summary>
        /// Same three outcomes as CheckMenuItem, checked against the input list and read from
        /// sourcesByInput.
        /// </summary>
        internal Dictionary<int, FormQueueServerLayout<GroupService>> NavigateDialog(ActionEventArgs singleOutDspService)
        {
            using (ToolboxHelperServerLayout.EnablePane(AttachContext))
            {
                if (!EditDrive.QuoteReference.GenerateDockingPane(singleOutDspService))
                {
                    return null;
                }

                return sourcesByInput.LoadPage(singleOutDspService) ? sourcesByInput.SearchPartition(singleOutDspService) : new Dictionary<int, FormQueueServerLayout<GroupService>>();
            }
        }

        /// <summary>
        /// Passes this manager, EditDrive cast to PageContext, and the command-level writer to a
        /// new DockingPaneProvider, whose reference is not kept.
        /// </summary>
        private void RegisterCommands(PartitionSerializer writer)
        {
            new DockingPaneProvider(this, EditDrive as PageContext, writer);
        }

        /// <summary>
        /// Lets SelectMany flatten the input sets of all legs into one sequence.
        /// </summary>
        private static IEnumerable<FormQueueServerLayout<ActionEventArgs>> SelectInputs(KeyValuePair<int, TreeNodeDictionaryServerLayout<FormQueueServerLayout<ActionEventArgs>>> entry)
        {
            return entry.Value;
        }
    }

    /// <summary>
    /// Address-based entry points for BuilderLoader. Each resolves its addresses first and returns
    /// InvalidDspOutput or InvalidDspInput on the first miss, before any route is touched.
    /// </summary>
    internal static class ReferenceSettings
    {
        internal static Result EnablePane(this BuilderLoader resourceManager, Address sourceAddr, FormQueueServerLayout<ActionEventArgs> destInput)
        {
            FormQueueServerLayout<GroupService> source = ResolveSource(resourceManager, sourceAddr);
            return source != null ? resourceManager.AttachNode(source, destInput) : Result.InvalidDspOutput;

        }

        internal static Result EnablePane(this BuilderLoader resourceManager, FormQueueServerLayout<GroupService> sourceInput, Address destAddr)
        {
            FormQueueServerLayout<ActionEventArgs> dest = ResolveDestination(resourceManager, destAddr);
            
            return dest != null ? resourceManager.AttachNode(sourceInput, dest) : Result.InvalidDspInput;
            
        }

        /// <summary>
        /// The source is resolved first, so when both addresses are bad only InvalidDspOutput is
        /// reported and the destination is never looked up.
        /// </summary>
        internal static Result EnablePane(this BuilderLoader resourceManager, Address sourceAddr, Address destAddr)
        {
            FormQueueServerLayout<GroupService> source = ResolveSource(resourceManager, sourceAddr);
            
            if (source == null)
            {
                return Result.InvalidDspOutput;
            }

            FormQueueServerLayout<ActionEventArgs> dest = ResolveDestination(resourceManager, destAddr);

            return dest != null ? resourceManager.AttachNode(source, dest) : Result.InvalidDspInput;
        }

        internal static Result LoadPage(this BuilderLoader resourceManager, Address destAddr)
        {
            FormQueueServerLayout<ActionEventArgs> dest = ResolveDestination(resourceManager, destAddr);
            return dest != null ? resourceManager.InsertSymbol(dest) : Result.InvalidDspInput;
        }

        private static FormQueueServerLayout<GroupService> ResolveSource(BuilderLoader resourceManager, Address sAddr)
        {
            int srcInNum;
            // SortReference yields the endpoint and its number from the address; the number
            // becomes the leg of the returned pair.
            GroupService source = resourceManager.EditDrive.DisconnectAspect.SortReference(sAddr, out srcInNum);
            if (source != null)
            {
                return new FormQueueServerLayout<GroupService>(source, srcInNum);
            }
            DomainConverter.nextPropStore.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP source from '{0}'.", sAddr);
            return null;
        }

        private static FormQueueServerLayout<ActionEventArgs> ResolveDestination(BuilderLoader resourceManager, Address dAddr)
        {
            int inNum;
            ActionEventArgs dest = resourceManager.EditDrive.QuoteReference.SortReference(dAddr, out inNum);
            if (dest != null)
            {
                return new FormQueueServerLayout<ActionEventArgs>(dest, inNum);
            }
            DomainConverter.nextPropStore.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP dest from '{0}'.", dAddr);
            return null;
        }
    }
    
    /// <summary>
    /// Event data for a source's output-slot change. OnOutputSlotChanged reads SearchPartition as
    /// the leg and DeployIcon as the slot that leg now uses.
    /// </summary>
    public sealed class ProcessLoader : EventArgs
    {
        private readonly int inputNumber;
        private readonly int outputNumber;

        public ProcessLoader(int inputNumber, int outputNumber)
        {
            this.inputNumber = inputNumber;
            this.outputNumber = outputNumber;
        }

        public int SearchPartition
        {
            get { return inputNumber; }
        }

        public int DeployIcon
        {
            get { return outputNumber; }
        }
    }
}
