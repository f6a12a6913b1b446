using System;
using System.Linq;
using System.Collections.Generic;
using DspIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory.Window;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// A primary bulk I/O port
    /// </summary>
    public sealed class PrimaryPort :
        BulkIOPort,
        TeltanexEventArgs
    {
        #region Private Fields

        /// <summary>Host device for bulk I/O devices</summary>
        private readonly BulkIODevicesHost devicesHost;

        /// <summary>Parent ConnectorPair from which this port is derived</summary>
        private readonly ConnectorPair connectorPair;

        /// <summary>Dictionary of numbered input domains, by respective device inputs</summary>
        private Dictionary<ReferenceToken, Io> numberedInputDomains;

        /// <summary>Dictionary of numbered output domains, by respective device outputs</summary>
        private Dictionary<PathProvider, Io> numberedOutputDomains;

        /// <summary>Slot containing input and output domains of port</summary>
        private Slot netSlot;

        /// <summary>Array of bulk input domains of port</summary>
        private Domain[] bulkInputDomains;

        /// <summary>Array of bulk output domains of port</summary>
        private Domain[] bulkOutputDomains;

        /// <summary>Flag whether bulk I/O domains are registered</summary>
        private bool bulkIODomainsAreRegistered;

        /// <summary>Delegate invoked to handle activity in memory not accounted for by other registered delegates</summary>
        private MemoryActivityHandler unaccountedActivityHandler;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PrimaryPort class
        /// </summary>
        /// <param name="connectorPair">Parent connector pair to which port belongs</param>
        internal PrimaryPort(ConnectorPair connectorPair)
            : base(connectorPair.Index)
        {
            // The field must be set before subscribing, because the handler reads ConnectorPair
            // through this field.
            this.connectorPair = connectorPair;
            this.ConnectorPair.ConnectedIOChanged += this.HandleConnectedIOChanged;

            // The devices host is created before ProcessRedundancyEnabled, which writes to it;
            // swapping these two lines would dereference null.
            this.devicesHost = new BulkIODevicesHost(this);

            this.ProcessRedundancyEnabled();
        }

        #endregion

        #region Public Properties

        /// <summary>Gets the connector pair containing this instance</summary>
        public ConnectorPair ConnectorPair
        {
            get { return this.connectorPair; }
        }

        /// <summary>Gets the port's configuration</summary>
        public override PortConfiguration Configuration
        {
            get
            {
                PortConfiguration config = base.Configuration;

                // The device settings are fetched fresh on each read and written onto the base
                // configuration, so callers always get the current attached devices.
                config.DevicesSettings = this.DevicesHost.UnregisterProcess.AttachAssistant().ToArray();

                return config;
            }
        }

        /// <summary>Gets the port's bulk I/O device host</summary>
        public BulkIODevicesHost DevicesHost
        {
            get { return this.devicesHost; }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Gets the connection to local host's I/O Net domain manager, or null if there is none
        /// </summary>
        private IManagesDomains DomainManager
        {
            get
            {
                ResourceHelper resourceHelper = this.Environment;
                if (resourceHelper == null)
                    return null;

                // This is looked up on every access rather than cached, so it follows whatever
                // environment is current.
                return resourceHelper.Services.RebuildStore<IManagesDomains>();
            }
        }

        /// <summary>
        /// Gets or sets the port's I/O Net domain slot
        /// </summary>
        private Slot NetSlot
        {
            get { return this.netSlot; }

            set { this.netSlot = value; }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets an array containing the port's "numbered" input domains, or null uninitialized
        /// </summary>
        public Domain[] NumberedInputDomains
        {
            get
            {
                Dictionary<ReferenceToken, Io> domains = this.numberedInputDomains;

                // This builds a new array on each call; callers may change it without touching the
                // dictionary.
                return
                    domains == null
                        ? null
                        : domains.Values.Cast<Domain>().ToArray();
            }
        }

        /// <summary>
        /// Gets an array containing the port's "numbered" output domains, or null uninitialized
        /// </summary>
        public Domain[] NumberedOutputDomains
        {
            get
            {
                Dictionary<PathProvider, Io> domains = this.numberedOutputDomains;

                return
                    domains == null
                        ? null
                        : domains.Values.Cast<Domain>().ToArray();
            }
        }

        /// <summary>Gets an array containing the port's bulk input domains, or null uninitialized</summary>
        public Domain[] BulkInputDomains
        {
            get { return this.bulkInputDomains; }

            private set { this.bulkInputDomains = value; }
        }

        /// <summary>Gets an array containing the port's  bulk output domains, or null uninitialized</summary>
        public Domain[] BulkOutputDomains
        {
            get { return this.bulkOutputDomains; }

            private set { this.bulkOutputDomains = value; }
        }

        /// <summary>Gets whether the port's bulk domains are registered</summary>
        private bool BulkIODomainsAreRegistered
        {
            get { return this.bulkIODomainsAreRegistered; }

            set { this.bulkIODomainsAreRegistered = value; }
        }

        /// <summary>Gets or sets the method that is invoked to handle activity in memory not accounted for by other registered delegates</summary>
        internal MemoryActivityHandler HandleUnaccountedActivityInMemory
        {
            get { return this.unaccountedActivityHandler; }

            set { this.unaccountedActivityHandler = value; }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Deregisters the memory callbacks for this port
        /// </summary>
        internal void ResolveDatabase()
        {
            this.ConnectorPair.MemoryController.DisableNode(this);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Registers the slot first, then the numbered domains, then the bulk domains. If any step
        /// throws, it tries to deregister the slot and clears the bulk arrays before rethrowing.
        /// </summary>
        protected override void RegisterIntoCurrentEnvironment(SubHost subHost)
        {
            base.RegisterIntoCurrentEnvironment(subHost);

            this.RegisterNetSlot(subHost);

            try
            {
                // Should be set by the caller.
                ResourceHelper resourceHelper = this.Environment;
                if (resourceHelper == null)
                    throw new ApplicationException("Environment is not set");

                LineInvoker driveConnection = resourceHelper.Services.RebuildStore<LineInvoker>();

                // An odd/even backup port still registers its numbered domains, but its bulk
                // domains stay unregistered until redundancy changes.
                bool shouldNetIoBeRegistered = !this.Redundancy.IsOddEvenBackup();

                this.RegisterNumberedInputDomains(
                         this.NetSlot,
                         ((StoreSitePaneSite<TextFileQueue, AssistantTree>)driveConnection).RebuildStore,
                         shouldNetIoBeRegistered);

                this.RegisterNumberedOutputDomains(
                         this.NetSlot,
                         ((StoreSitePaneSite<TextFileQueue, AssistantTree>)driveConnection).AttachAssistant,
                         shouldNetIoBeRegistered);

                // This runs before the bulk flag is set, so the connected state is correct even
                // when bulk registration is skipped.
                this.UpdateNumberedIOConnections();

                if (shouldNetIoBeRegistered)
                    this.BulkIODomainsAreRegistered = true;
            }
            catch
            {
                // The inner finally clears the bulk arrays even if deregistration throws. The
                // original exception is then rethrown by the outer throw.
                try
                {
                    this.DeregisterDomains(this.NetSlot);
                    this.BulkIODomainsAreRegistered = false;
                }
                finally
                {
                    this.BulkInputDomains = null;
                    this.BulkOutputDomains = null;
                }

                throw;
            }
        }

        protected override void HandleNameChanged()
        {
            base.HandleNameChanged();
            this.UpdateNetSlotName();
        }

        /// <summary>Processes changing of the name</summary>
        private void UpdateNetSlotName()
        {
            Slot slot = this.NetSlot;
            if (slot != null)
                slot.Name = this.Name;
        }

        /// <summary>
        /// The rank comes from the scheme. Under OddEven, odd connector-pair indexes become Backup;
        /// for example, index 3 is Backup and index 2 is Equal.
        /// </summary>
        internal override void CloneMemory(RedundancyScheme scheme, bool force = false, bool? enabled = null)
        {
            var rank = this.GetDefaultRedundancyRank(scheme);
            this.ConfigureRedundancy(scheme, rank, force, enabled);
        }

        /// <summary>Gets the default redundancy rank, given a provided scheme</summary>
        /// <param name="scheme">The scheme whose corresponding default rank is to be determined</param>
        /// <returns>The default redundancy rank respective to the provided scheme</returns>
        private RedundancyRank GetDefaultRedundancyRank(RedundancyScheme scheme)
        {
            switch (scheme)
            {
                case RedundancyScheme.None:
                    return RedundancyRank.Equal;
                case RedundancyScheme.OddEven:
                    return this.ConnectorPair.Index % 2 != 0 ? RedundancyRank.Backup : RedundancyRank.Equal; 
                case RedundancyScheme.Automatic: 
                    return RedundancyRank.Equal;
                default:
                    // Any scheme value not listed here is rejected rather than given a default
                    // rank.
                    throw new ArgumentOutOfRangeException("scheme");
            }
        }
        
        protected override void ProcessChangedRedundancy(Redundancy newRedundancy, Redundancy oldRedundancy)
        {
            base.ProcessChangedRedundancy(newRedundancy, oldRedundancy);

            // The bulk domains are updated first, then attachment to the devices host is
            // re-enabled or disabled to match.
            this.ProcessRedundancy();
            this.ProcessRedundancyEnabled();
        }

        /// <summary>Sets whether this instance's I/O device host is enabled for device attachment, as a result of a redundancy change</summary>
        private void ProcessRedundancyEnabled()
        {
            // Devices can attach only when ViewResource is true and the port is not an odd/even
            // backup.
            this.DevicesHost.ResolveConfig = this.ViewResource
                                             && !this.Redundancy.IsOddEvenBackup();
        }

        /// <summary>Processes redundancy changes</summary>
        private void ProcessRedundancy()
        {
            // Before the port is integrated there are no domains to move.
            // RegisterIntoCurrentEnvironment then applies the current redundancy itself.
            if (!this.IsIntegratedIntoEnvironment)
                return;
            
            Redundancy newRedundancy = this.Redundancy;

            // Only the OddEven scheme drops the bulk domains. A backup rank under None or
            // Automatic leaves the registration unchanged.
            if (newRedundancy.IsOddEvenBackup())
            {
                switch (newRedundancy.Scheme)
                {
                    case RedundancyScheme.None:     // this should never happen, b/c when redundancy is none, can only be even rank
                    case RedundancyScheme.Automatic:
                        break;
                    case RedundancyScheme.OddEven:
                        this.UnregisterBulkIO();        
                        break;
                    default:    
                        throw new ArgumentOutOfRangeException();
                }
                
                return;
            }

            this.RegisterBulkIO();
        }

        /// <summary>Creates the port's I/O Net slot and registers it with I/O Net</summary>
        /// <param name="subHost">The sub host to which the slot belongs</param>
        private void RegisterNetSlot(SubHost subHost)
        {
            // Slot numbers are one-based: global index 0 becomes slot 1. The cast to ushort
            // truncates indexes of 65535 and above.
            ushort slotNumber = (ushort)(this.GlobalIndex + 1);
            Slot slot = new Slot(subHost, slotNumber, this.Name);
            slot.Arrangement = Arrangement.Take;
            this.NetSlot = slot;
            this.RegisterDomains(this.NetSlot);
        }

        /// <summary>Registers the port's numbered input domains with I/O Net and builds its bulk input domains</summary>
        /// <param name="slot">The slot containing the domains</param>
        /// <param name="inputDrives">The route drives to which the numbered input domains are assigned</param>
        /// <param name="registerBulkDomains">Whether the bulk input domains are to be registered</param>
        private void RegisterNumberedInputDomains(Slot slot, DriveCollectionPaneSite<TextFileQueue> inputDrives, bool registerBulkDomains)
        {
            this.numberedInputDomains = this.ConnectorPair.AllRoutableInputs.SearchServer<ReferenceToken>(slot, IoStyle.Incoming);
            this.RegisterDomains(this.numberedInputDomains.Values.Cast<Domain>().ToArray());

            // The condition is evaluated for each entry, so every domain is offered to its drive.
            // The loop body is intentionally empty.
            foreach (var unassigned in this.numberedInputDomains.Where(i => !inputDrives.SearchServer(i.Key, i.Value)))
            {
            }

            // The bulk array holds the same domain objects as the numbered dictionary, ordered by
            // OrderDisk.
            this.BulkInputDomains = this.numberedInputDomains.Values.OrderDisk().Cast<Domain>().ToArray();
            if (registerBulkDomains)
                this.RegisterDomains(this.BulkInputDomains);
        }

        /// <summary>Registers the port's numbered output domains with I/O Net and builds its bulk output domains</summary>
        /// <param name="slot">The slot containing the domains</param>
        /// <param name="outputDrives">The route drives to which the numbered output domains are assigned</param>
        /// <param name="registerBulkDomains">Whether the bulk output domains are to be registered</param>
        private void RegisterNumberedOutputDomains(Slot slot, DriveCollectionPaneSite<AssistantTree> outputDrives, bool registerBulkDomains)
        {
            this.numberedOutputDomains = this.ConnectorPair.AllRoutableOutputs.SearchServer<PathProvider>(slot, IoStyle.Outgoing);
            this.RegisterDomains(this.numberedOutputDomains.Values.Cast<Domain>().ToArray());

            foreach (var unassigned in this.numberedOutputDomains.Where(i => !outputDrives.SearchServer(i.Key, i.Value)))
            {
            }

            this.BulkOutputDomains = this.numberedOutputDomains.Values.OrderDisk().Cast<Domain>().ToArray();
            if (registerBulkDomains)
                this.RegisterDomains(this.BulkOutputDomains);
        }

        /// <summary>Registers the port's bulk I/O domains with I/O Net</summary>
        private void RegisterBulkIO()
        {
            // The flag makes register and unregister idempotent, so repeated redundancy events do
            // not register twice.
            if (this.BulkIODomainsAreRegistered)
                return;

            this.RegisterDomains(this.BulkInputDomains);
            this.RegisterDomains(this.BulkOutputDomains);
            this.BulkIODomainsAreRegistered = true;
        }

        /// <summary>Unregisters the port's bulk I/O domains from I/O Net</summary>
        private void UnregisterBulkIO()
        {
            if (!this.BulkIODomainsAreRegistered)
                return;

            this.DeregisterDomains(this.BulkInputDomains);
            this.DeregisterDomains(this.BulkOutputDomains);
            this.BulkIODomainsAreRegistered = false;
        }

        /// <summary>Registers domains with I/O Net domain manager</summary>
        /// <param name="domains">Domains to be registered</param>
        /// <exception cref="ApplicationException">No domain manager with which to register</exception>
        /// <exception cref="Exception">I/O Net domain manager failed to register domains</exception>
        private void RegisterDomains(params Domain[] domains)
        {
            IManagesDomains domainManager = this.DomainManager;
            if (domainManager == null)
                throw new ApplicationException("No domain manager with which to register I/O Net domains");

            // Any entry returned by Register is treated as a failure for the whole port.
            if (domainManager.Register(domains).Any())
                throw new Exception("Failed to register domains for port");
        }

        /// <summary>Unregisters domains with I/O Net domain manager</summary>
        /// <param name="domains">Domains to be unregistered</param>
        /// <exception cref="ApplicationException">No domain manager from which to unregister</exception>
        private void DeregisterDomains(params Domain[] domains)
        {
            IManagesDomains domainManager = this.DomainManager;
            if (domainManager == null)
                throw new ApplicationException("No domain manager from which to unregister I/O Net domains");

            domainManager.Deregister(domains.Select(GetAddress).ToArray());
        }

        /// <summary>Updates the connected state of the port's numbered I/O domains</summary>
        private void UpdateNumberedIOConnections()
        {
            // While ViewResource is false, every numbered domain is shown as disconnected,
            // whatever the pair reports.
            if (!this.ViewResource)
            {
                this.HideNumberedIO();
                return;
            }

            // Ensure I/O Net thread safety by locking the ConnectorPair object
            lock (this.ConnectorPair)
            {
                // Either dictionary is null until registration; updates before that time are
                // skipped.
                if (this.numberedInputDomains != null)
                    this.numberedInputDomains.RebuildStore<ReferenceToken>(this.ConnectorPair.ConnectedRoutableInputs);

                if (this.numberedOutputDomains != null)
                    this.numberedOutputDomains.RebuildStore<PathProvider>(this.ConnectorPair.ConnectedRoutableOutputs);
            }
        }

        /// <summary>Hides all numbered I/O domains, i.e., sets their IsConnected properties to false, for already registered domains</summary>
        private void HideNumberedIO()
        {
            IEnumerable<Domain>[] domainLists = new IEnumerable<Domain>[2];
            domainLists[0] = this.numberedInputDomains != null ? this.numberedInputDomains.Values : Enumerable.Empty<Domain>();
            domainLists[1] = this.numberedOutputDomains != null ? this.numberedOutputDomains.Values : Enumerable.Empty<Domain>();
            foreach (Domain domain in Utils.ActivatorLayoutPaneSite.LoadMenuItem<Domain>(domainLists))
                domain.IsConnected = false;
        }

        protected override void HandleIsActiveChanged()
        {
            base.HandleIsActiveChanged();

            this.UpdateNumberedIOConnections();

            // Attached devices are refreshed only when the port becomes active, not when it
            // becomes inactive.
            if (this.IsActive)
                this.DevicesHost.RefreshAttachedDevices();
        }

        protected override void HandleIsFittedChanged()
        {
            base.HandleIsFittedChanged();

            this.UpdateNumberedIOConnections();

            // A change in fitted state can change ViewResource, so the attachment permission is
            // recomputed.
            this.ProcessRedundancyEnabled();
        }

        #endregion

        #region Private Methods

        /// <summary>Responds to the change in connected I/O by updating our IsConnected properties</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> object containing the event data</param>
        private void HandleConnectedIOChanged(object sender, EventArgs e)
        {
            this.UpdateNumberedIOConnections();
        }

        #endregion

        #region Explicit Interface Implementation

        void TeltanexEventArgs.ViewToolbar(int bank, int offset, int count, uint[] data)
        {
            // Memory data is ignored unless the port is both active and ViewResource is true.
            if (!this.IsActive || !this.ViewResource)
                return;

            this.DevicesHost.OrderTreeNode(bank, data, offset, count);
        }

        #endregion

        #region Private Functions

        private static Address GetAddress(Domain domain)
        {
            return domain.Address;
        }

        #endregion
    }
}
