/*
 * Builds and maintains the domain tree that exposes one MADI connector's routable audio inputs and
 * outputs to the network domains manager. RegisterIntoEnvironment must run after
 * MadiRedundancyProvider is set: it creates a container slot, then one numbered Io domain under
 * that slot per routable input and output, and component domains assembled from those Io domains.
 * The numbered domains are also registered in the DSP source or destination registry. The
 * component domains are registered with the manager only while the redundancy is not an odd/even
 * backup, and AdjustRegistrationOfNetDomains adds or removes them later, tracked by one flag.
 * Changes to the connector's connected IO or fitted state refresh the connection flags;
 * connected-IO changes also rename the numbered domains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    public class MadiPortNetDomains : HardwareObject
    {
        public MadiPortNetDomains(MadiConnector madiConnector, int indexInRange = 0)
        {
            PriroraAssert.Assert(madiConnector != null);

            this.madiConnector = madiConnector;
            // The handler refreshes connection state before renaming. Before registration it
            // changes nothing, because the refresh returns early while NetSlot is null and the
            // dictionaries are still null.
            MadiConnector.ConnectedIOChanged += (_, __) =>
                                                    {
                                                        RefreshIODomainLayers();
                                                        RenumberIODomains();
                                                    };
            this.indexInRange = indexInRange;
        }

        /// <summary>
        /// Uses a caller-chosen slot index instead of the connector's own Index when the container
        /// slot is created; indexInRange is left at 0.
        /// </summary>
        public MadiPortNetDomains(MadiConnector madiConnector, ushort fixedSlotIndex) : this(madiConnector, 0)
        {
            this.fixedSlotIndex = fixedSlotIndex;
        }

        public MadiConnector MadiConnector => madiConnector;

        internal IHasRedundancy MadiRedundancyProvider
        {
            get => madiRedundancyProvider;
            set => madiRedundancyProvider = value;
        }

        public Slot NetSlot { get; private set; }

        /// <summary>
        /// Null until RegisterIntoEnvironment has created the numbered domains, and each read
        /// builds a new array.
        /// </summary>
        public Domain[] NumberedInputDomains => 
            // After registration of I/O Net Domains this will end up being whatever Domains
            // were created at registration time

            numberedInputDomainByRoutableInput?.Values.Cast<Domain>().ToArray();

        public Domain[] NumberedOutputDomains =>
            // After registration of I/O Net Domains this will end up being whatever Domains
            // were created at registration time

            numberedOutputDomainByRoutableOutput?.Values.Cast<Domain>().ToArray();

        public Domain[] InputDomains { get; private set; }

        public Domain[] OutputDomains { get; private set; }

        private bool BulkIODomainsAreRegistered
        {
            get => bulkIODomainsAreRegistered;
            set => bulkIODomainsAreRegistered = value;
        }

        /// <summary>
        /// Offset added to every numbered domain's name, for inputs and outputs alike. For example,
        /// indexInRange 2 with 64 connected IOs gives 128, so the first domain is named "129".
        /// </summary>
        private int FirstInputDomainIndex => indexInRange * MadiConnector.ConnectedIOCount;

        public DomainsManager DomainsManager
        {
            get => domainsManager;
            set => domainsManager = value;
        }

        /// <summary>
        /// MadiRedundancyProvider must already be set, because its Redundancy is read here without
        /// a null check. DomainsManager is assigned first because every RegisterDomains call
        /// depends on it.
        /// </summary>
        public void RegisterIntoEnvironment(IEnvironment environment, SubHost subHost, string initialName)
        {
            PriroraAssert.Assert(environment != null);
            PriroraAssert.Assert(subHost != null);
            PriroraAssert.Assert(initialName != null);

            DomainsManager = environment.Services.Get<NetManager>().Domains;

            CreateAndRegisterContainerDomain(subHost, initialName);

            try
            {
                var dspIoRegistry = environment.Services.Get<DspIoRegistry>();

                // In an odd/even backup the numbered domains are still registered; only the
                // component domains are skipped, and the flag stays false so
                // AdjustRegistrationOfNetDomains can register them later.
                var shouldRegisterIODomains = !madiRedundancyProvider.Redundancy.IsOddEvenBackup();
                CreateAndRegisterInputDomains(NetSlot, ((RoutableIORegistry<IDspSource, IDspDest>) dspIoRegistry).Sources, shouldRegisterIODomains);
                CreateAndRegisterOutputDomains(NetSlot, ((RoutableIORegistry<IDspSource, IDspDest>) dspIoRegistry).Dests, shouldRegisterIODomains);
                RefreshIODomainLayers();
                RenumberIODomains();
                if (shouldRegisterIODomains)
                {
                    BulkIODomainsAreRegistered = true;
                }
            }
            catch
            {
                // Rolls back the partial registration, clears the component arrays even if the
                // unregister throws, and then rethrows the original failure.
                try
                {
                    UnregisterDomains(NetSlot); // 1st one unregisters children too
                    BulkIODomainsAreRegistered = false;
                }
                finally
                {
                    InputDomains = null;
                    OutputDomains = null;
                } 

                throw;
            }
        }

        private void CreateAndRegisterContainerDomain(SubHost subHost, string name)
        {
            PriroraAssert.Assert(subHost != null);

            // The slot index is one more than the chosen zero-based index. For example,
            // fixedSlotIndex 3 gives slot 4, and without it connector Index 0 gives slot 1.
            if (fixedSlotIndex.HasValue)
            {
                var autoIndex = (ushort) (fixedSlotIndex + 1);
                NetSlot = new Slot(subHost, autoIndex, name, Arrangement.Contiguous);
            }
            else
            {
                var autoIndex = (ushort) (MadiConnector.Index + 1);
                NetSlot = new Slot(subHost, autoIndex, name, Arrangement.Contiguous);
            }

            RegisterDomains(NetSlot);
        }

        private void RegisterDomains(params Domain[] domains)
        {
            PriroraAssert.Assert(domains != null && domains.ForAll(domain => domain != null));

            var manager = DomainsManager;
            if (manager == null)
                throw new ApplicationException("No domain manager with which to register I/O Net domains");

            // Register returns a collection of failures, so any element means at least one domain
            // was refused and the whole call throws.
            if (manager.Register(domains).Any())
            {
                throw new Exception("Failed to register domains for port");
            }
        }

        private void CreateAndRegisterInputDomains(Slot netSlot, Registry<IDspSource> sourceRegistry, bool shouldBeRegistered)
        {
            PriroraAssert.Assert(netSlot != null);
            PriroraAssert.Assert(sourceRegistry != null);

            // The dictionary maps each routable input to the Io domain created under the slot. Its
            // enumeration order later decides each domain's number.
            numberedInputDomainByRoutableInput = MadiConnector.AllRoutableInputs.MakeAudioIO(netSlot, NetworkTypes.RoutingAssignerArgs.IoStyle.Input);

            RegisterDomains(numberedInputDomainByRoutableInput.Values.Cast<Domain>().ToArray());

            // Now to populate the usual IoDictionary we need to register the names in the DSP registry
            foreach (var kvp in numberedInputDomainByRoutableInput.Where(pair => !sourceRegistry.Register(pair.Key, pair.Value)))
            {
                PriroraAssert.Assert(false, "Failed to register " + kvp.Key);
            }

            // Component domains are derived from the Io domains and are registered only when the
            // port is not an odd/even backup.
            InputDomains = numberedInputDomainByRoutableInput.Values.MakeAudioComponent().Cast<Domain>().ToArray();

            if (shouldBeRegistered)
            {
                RegisterDomains(InputDomains);
            }
        }

        private void CreateAndRegisterOutputDomains(Slot netSlot, Registry<IDspDest> destRegistry, bool shouldBeRegistered)
        {
            PriroraAssert.Assert(netSlot != null, "netSlot != null");
            PriroraAssert.Assert(destRegistry != null, "destRegistry != null");

            numberedOutputDomainByRoutableOutput = MadiConnector.AllRoutableOutputs.MakeAudioIO(netSlot, NetworkTypes.RoutingAssignerArgs.IoStyle.Output);

            RegisterDomains(numberedOutputDomainByRoutableOutput.Values.Cast<Domain>().ToArray());

            // Now to populate the usual IoDictionary we need to register the names in the DSP registry
            foreach (var kvp in numberedOutputDomainByRoutableOutput.Where(pair => !destRegistry.Register(pair.Key, pair.Value)))
            {
                PriroraAssert.Assert(false, "Failed to register " + kvp.Key);
            }

            OutputDomains = numberedOutputDomainByRoutableOutput.Values.MakeAudioComponent().Cast<Domain>().ToArray();

            if (shouldBeRegistered)
            {
                RegisterDomains(OutputDomains);
            }
        }

        public void RefreshIODomainLayers()
        {
            // NetSlot is null before RegisterIntoEnvironment, so nothing exists yet to update.
            if (NetSlot == null)
                return;

            if (IsFitted == false)
            {
                NetSlot.IsConnected = false;
                ClearILayerPopulations();
            }
            else
            {
                // Holding the connector's monitor keeps the connected count and the connected
                // input and output lists from being read under different locks.
                lock (MadiConnector)
                {
                    // The slot counts as connected only if at least one IO on the connector is
                    // connected.
                    NetSlot.IsConnected = MadiConnector.ConnectedIOCount > 0;

                    if (numberedInputDomainByRoutableInput != null)
                    {
                        numberedInputDomainByRoutableInput.ConfigureIODomainConnections(MadiConnector.ConnectedRoutableInputs);
                    }

                    if (numberedOutputDomainByRoutableOutput != null)
                    {
                        numberedOutputDomainByRoutableOutput.ConfigureIODomainConnections(MadiConnector.ConnectedRoutableOutputs);
                    }
                }
            }
        }

        private void RenumberIODomains()
        {
            // Inputs and outputs are numbered independently, so input 1 and output 1 share the
            // same name, offset by FirstInputDomainIndex.
            numberedInputDomainByRoutableInput?.Values.ForEach((io, i) => ApplyDomainNumber(io, i));
            numberedOutputDomainByRoutableOutput?.Values.ForEach((io, i) => ApplyDomainNumber(io, i));
        }

        private void ApplyDomainNumber(Domain domain, int index)
        {
            domain.Name = (index + 1 + FirstInputDomainIndex).ToString();
        }

        public void ApplyNameToNetSlot(string name)
        {
            if (NetSlot != null)
            {
                NetSlot.Name = name;
            }
        }

        private void ClearILayerPopulations()
        {
            // Each children collection on the rack, slot, and port that links them all together
            // should forget they had anything connected.  This is because there is a parallel
            // attempt in the domains to do the same thing that happens when IO is disconnected from
            // a leaf domain.

            var domains = Enumerables.Flatten(numberedInputDomainByRoutableInput?.Values.Cast<Domain>() ?? Enumerable.Empty<Domain>(), numberedOutputDomainByRoutableOutput?.Values.Cast<Domain>() ?? Enumerable.Empty<Domain>());
            foreach (var domain in domains)
            {
                domain.IsConnected = false;
            }
        }

        /// <summary>
        /// Only the OddEvenAdjacent scheme unregisters the component domains when in an odd/even
        /// backup. None and Parallel keep the current state, and any other scheme throws.
        /// </summary>
        public void AdjustRegistrationOfNetDomains()
        {
            var redundancy = madiRedundancyProvider.Redundancy;

            if (redundancy.IsOddEvenBackup())
            {
                switch (redundancy.Scheme)
                {
                    case RedundancyScheme.None:
                    case RedundancyScheme.Parallel:
                        // Do nothing
                        return;
                    case RedundancyScheme.OddEvenAdjacent:
                        UnregisterIODomains();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                RegisterIODomains();
            }
        }

        private void RegisterIODomains()
        {
            // The flag makes repeated calls harmless, so redundancy changes can call this without
            // checking the current state.
            if (BulkIODomainsAreRegistered)
            {
                return;
            }
            RegisterDomains(InputDomains);
            RegisterDomains(OutputDomains);
            BulkIODomainsAreRegistered = true;
        }

        /// <summary>
        /// Only the component domains are removed; the container slot and the numbered Io domains
        /// stay registered.
        /// </summary>
        public void UnregisterIODomains()
        {
            if (!BulkIODomainsAreRegistered)
            {
                return;
            }
            UnregisterDomains(InputDomains);
            UnregisterDomains(OutputDomains);
            BulkIODomainsAreRegistered = false;
        }

        private void UnregisterDomains(params Domain[] domains)
        {
            PriroraAssert.Assert(domains != null && domains.ForAll(domain => domain != null));

            var manager = DomainsManager;
            if (manager == null)
                throw new ApplicationException("No domain manager from which to unregister I/O Net domains");

            // Domains are removed by address, and the manager's result is not checked.
            manager.Deregister(domains.Select(domain => domain.Address).ToArray());
        }

        protected override void HandleIsFittedChanged()
        {
            base.HandleIsFittedChanged();
            // A port that stops being fitted has all its domains marked disconnected; when it is
            // fitted again, the flags are rebuilt from the connector.
            RefreshIODomainLayers();
        }

        private readonly MadiConnector madiConnector;
        private Dictionary<RoutableDspCardInput, Io> numberedInputDomainByRoutableInput;
        private Dictionary<RoutableDspCardOutput, Io> numberedOutputDomainByRoutableOutput;
        private readonly int indexInRange;
        private readonly ushort? fixedSlotIndex;
        private IHasRedundancy madiRedundancyProvider;
        /// <summary>
        /// Tracks only the component InputDomains and OutputDomains, not the slot or the numbered
        /// domains.
        /// </summary>
        private bool bulkIODomainsAreRegistered;
        private DomainsManager domainsManager;
    }
}
