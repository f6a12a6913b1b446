/*
 * Drives a main DSP-core primary MADI port that owns its net domains and a BulkIO devices host. A
 * memory listener forwards memory-change callbacks to the devices host, but only while the port is
 * active and fitted. Changes to the fitted, active, redundancy and name state are pushed on to the
 * net domains. They also recompute whether the devices host accepts attachments, which is allowed
 * only for a fitted port that is not an odd/even backup. The reported configuration adds the
 * hosted devices' settings to the base configuration.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

using System;
using System.Linq;

namespace PRIRORA.BulkIO
{
    // Primary MADI port driver that owns the net domains and the BulkIO devices host.
    public sealed class MainDspCorePrimaryMadiPortDriver : PrimaryMadiPortDriver
    {
        /// <summary>
        /// Provides access to MADI I/O domains owned by this driver.
        /// </summary>
        private readonly MadiPortNetDomains madiPortNetDomains;

        public MadiPortNetDomains MadiPortNetDomains { get { return this.madiPortNetDomains; } }

        private readonly BulkIODevicesHost devicesHost;

        public BulkIODevicesHost DevicesHost { get { return this.devicesHost; } }

        private MemoryActivityHandler handleUnaccountedActivityInMemory;

        internal MemoryActivityHandler HandleUnaccountedActivityInMemory
        {
            get { return this.handleUnaccountedActivityInMemory; }
            set { this.handleUnaccountedActivityInMemory = value;  }
        }

        private class MemoryListener : MemoryController.IListener
        {
            private readonly MainDspCorePrimaryMadiPortDriver portDriver;

            public MemoryListener(MainDspCorePrimaryMadiPortDriver portDriver)
            {
                PriroraAssert.Assert(portDriver != null);
                this.portDriver = portDriver;
            }

            /// <summary>
            /// Callbacks are dropped while the port is inactive or unfitted, so the devices host
            /// only receives memory data from a live port.
            /// </summary>
            void MemoryController.IListener.MemoryChangeHandler(int index, int start, int count, uint[] values)
            {
                if (!this.portDriver.IsActive || !this.portDriver.IsFitted)
                    return;

                this.portDriver.DevicesHost.ExitPackage(index, values, start, count);
            }
        }

        /// <summary>
        /// Tells MADI-I port's memory controller to use the object to get callbacks when
        /// memory sectors become available (\see IListener).
        /// </summary>
        internal void ToggleMenuItemAndAddCommand()
        {
            // Replaces the connector's memory-controller listener with one bound to this driver.
            // Until this is called, memory changes never reach DevicesHost.
            this.MadiPortNetDomains.MadiConnector.MemoryController.SetListener(new MemoryListener(this));
        }

        public sealed override RedundancyRank DspCoreRedundancyRank
        {
            get
            {
                return RedundancyRank.Main;
            }
        }

        public override PortConfiguration Configuration
        {
            get
            {
                PortConfiguration configuration = base.Configuration;
                // Builds a fresh array of hosted device settings each time the property is read.
                configuration.DevicesSettings = DevicesHost.HostedDevices.Settings().ToArray();
                return configuration;
            }
        }

        public MainDspCorePrimaryMadiPortDriver(MadiPortNetDomains madiPortNetDomains, IMadiPortEnvironment madiPortEnvironment = null) : base(madiPortNetDomains.MadiConnector, madiPortEnvironment)
        {
            PriroraAssert.Assert(madiPortNetDomains != null);
            this.madiPortNetDomains = madiPortNetDomains;
            // The net domains use this driver as their redundancy provider, and they receive the
            // current fitted state right away.
            this.MadiPortNetDomains.MadiRedundancyProvider = this;
            madiPortNetDomains.IsFitted = this.IsFitted;
            // The devices host must exist before UpdateAcceptsAttachments runs, because that
            // method writes DevicesHost.AcceptsAttachments.
            this.devicesHost = new BulkIODevicesHost(this);

            UpdateAcceptsAttachments();

            FinishInit();
        }

        protected sealed override void RegisterIntoCurrentEnvironment(SubHost subHost)
        {
            base.RegisterIntoCurrentEnvironment(subHost);
            this.MadiPortNetDomains.RegisterIntoEnvironment(Environment, subHost, Name);
        }

        protected sealed override void HandleNameChanged()
        {
            base.HandleNameChanged();
            // The null-conditional skips the call if the name changes while madiPortNetDomains is
            // still unassigned.
            this.MadiPortNetDomains?.ApplyNameToNetSlot(Name);
        }

        protected sealed override void ProcessChangedRedundancy(Redundancy newRedundancy, Redundancy oldRedundancy)
        {
            base.ProcessChangedRedundancy(newRedundancy, oldRedundancy);
            // Domain registration is only adjusted once the port is integrated into an
            // environment; attachment acceptance is refreshed regardless.
            if (this.IsIntegratedIntoEnvironment)
                this.MadiPortNetDomains.AdjustRegistrationOfNetDomains();

            // Refresh BulkIO device attachment database.
            UpdateAcceptsAttachments();
        }

        private void UpdateAcceptsAttachments()
        {
            // For example, a fitted port whose redundancy is enabled with OddEvenAdjacent and rank
            // Backup gets false; the same port without redundancy gets true.
            DevicesHost.AcceptsAttachments = IsFitted && !(this as MainDspCorePrimaryMadiPortDriver).Redundancy.IsOddEvenBackup();
        }

        protected override void HandleIsActiveChanged()
        {
            base.HandleIsActiveChanged();
            this.MadiPortNetDomains.RefreshIODomainLayers();
            // Domain layers are refreshed on every change, but attached devices are refreshed only
            // when the port becomes active.
            if (IsActive)
                this.DevicesHost.RefreshAttachedDevices();
        }

        protected override void HandleIsFittedChanged()
        {
            base.HandleIsFittedChanged();
            this.MadiPortNetDomains.IsFitted = IsFitted;
            UpdateAcceptsAttachments();
        }
    }
}
