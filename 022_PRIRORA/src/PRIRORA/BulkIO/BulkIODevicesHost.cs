/*
 * Hosts bulk I/O devices on one primary MADI port driver, whose lock status, sample rate,
 * connector and domains it reflects. Network status comes from an optional redundant port pair
 * when that pair reports Safe or Unsafe, and otherwise from the port lock, recomputed on lock,
 * redundancy and offline changes. Changed I/O control memory is offered first to the hosted device
 * at that chain index and offset, then to a conflicting device, and finally to the port driver's
 * handler for unaccounted activity. Whether the sample rate allows daisy chaining limits which
 * devices may attach and which classifications are offered, and hosted device changes update each
 * chainable device's chained flag before classifications are re-announced.
 */
namespace PRIRORA.BulkIO
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using SolraLor;
    using SolraLor.Domains;
    using NetworkTypes;
    using NetworkTypes.IODevice;
    using UtilsLib;

    public sealed class BulkIODevicesHost : DevicesHost
    {
        /// <summary>
        /// Fixed for the host's lifetime; the redundant pair is assigned later, at most once,
        /// through CopyCondition.
        /// </summary>
        private readonly MainDspCorePrimaryMadiPortDriver madiPortDriver;
        private RedundantMadiPortPairDriver redundantMadiPortPairDriver;

        internal BulkIODevicesHost(MainDspCorePrimaryMadiPortDriver madiPortDriver)
        {
            PriroraAssert.Assert(madiPortDriver != null, "madiPortDriver != null");

            this.madiPortDriver = madiPortDriver;
            this.madiPortDriver.LockStatusChanged += this.HandleLockStatusChanged;
            this.madiPortDriver.SampleRateChanged += this.HandleSampleRateChanged;

            // Id and MadiConnector both read the connector back from Services, so it must be
            // registered before they are used.
            this.Services.Register(this.madiPortDriver.MadiConnector);

            this.SetUpConflictingDevicesDisposal();

            // Status is computed once here because the subscribed events only fire on later
            // changes.
            this.UpdateNetworkStatus();
            this.HostedDevices.CollectionChanged += this.HandleHostedDevicesChanged;
        }

        public override int Id
        {
            get { return MadiConnector.Index; }
        }

        public override AssignerRegularity Regularity
        {
            get { return this.madiPortDriver.Regularity; }
        }

        public override Int32 Regular
        {
            get
            {
                // One-based position of the port driver's host; Index below is the one-based
                // position of the port driver on that host.
                return madiPortDriver.Host.Index + 1;
            }
        }

        public override Int32 Index
        {
            get
            {
                return madiPortDriver.IndexOnHost + 1;
            }
        }

        public MadiConnector MadiConnector { get { return Services.Get<MadiConnector>();} }

        public Domain[] InputDomains
        {
            get
            {
                return madiPortDriver.MadiPortNetDomains.InputDomains;
            }
        }

        public Domain[] OutputDomains
        {
            get
            {
                return madiPortDriver.MadiPortNetDomains.OutputDomains;
            }
        }

        internal RedundantMadiPortPairDriver CopyCondition
        {
            get { return this.redundantMadiPortPairDriver; }
            // Takes only a single non-null assignment; it then subscribes to status changes and
            // recomputes network status at once so the pair's current state applies.
            set
            {
                PriroraAssert.Assert(value != null, "value != null");
                PriroraAssert.Assert(this.redundantMadiPortPairDriver == null, "m_redundantMadiPortPairDriver == null");

                this.redundantMadiPortPairDriver = value;
                this.redundantMadiPortPairDriver.StatusChanged += this.HandleRedundancyStatusChanged;
                this.UpdateNetworkStatus();
            }
        }

        private Boolean AllowsDaisyChaining { get { return SampleRateExtensions.AllowsDaisyChaining(madiPortDriver.SampleRate); } }

        private void SetUpConflictingDevicesDisposal()
        {
            new IODevice.DevicesAutoDisposer(ConflictingDevices);
        }

        public override void RefreshAttachedDevices()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "RefreshAttachedDevices()");
            try
            {
                // When attachments are accepted, the connector's memory controller refreshes its
                // listener; otherwise every device is purged by force.
                if (AcceptsAttachments)
                {
                    InsertControl();
                }
                else
                {
                    InfoTrace.TraceEvent(TraceEventType.Verbose, 0, "{0} force-purging all devices", this);
                    PurgeDevices(PRIRORA.IODevice.DeviceCollection.RemovalPolicy.Force);
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "RefreshAttachedDevices()");
            }

        }

        internal void ExitPackage(Int32 index, UInt32[] memory, Int32 offsetInBytes, Int32 sizeInBytes)
        {
            PriroraAssert.Assert(memory != null, "memory != null");
            if (!AcceptsAttachments)
                return;
            // An index above zero addresses a device further down a chain, which is ignored when
            // the sample rate rules out daisy chaining.
            if (index > 0 && !AllowsDaisyChaining)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "{0} ProcessIOControlMemory: index is {1} but daisy-chaining is inhibited", this, index);
                return;
            }
            var controllableDevice = HostedDevices.GetControllableDevice(index, offsetInBytes);
            if (controllableDevice != null)
            {
                var memoryWindow = new MemoryWindow(memory, (UInt32)offsetInBytes, (UInt32)sizeInBytes);
                // Only a hosted device that reports the change handled stops the search; otherwise
                // the conflicting devices get a turn.
                if (controllableDevice.HandleMemoryChanged(memoryWindow))
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "{0} ProcessIOControlMemory: hosted device {1} handled I/O control memory", this, controllableDevice);
                    return;
                }
            }
            // A matching conflicting device ends processing whether or not it handles the memory,
            // so the fallback handler below runs only when neither a handled hosted device nor any
            // conflicting device matched.
            var conflictingDevice = ConflictingDevices.GetControllableDevice(index, offsetInBytes);
            if (conflictingDevice != null)
            {
                var memoryWindow = new MemoryWindow(memory, (UInt32)offsetInBytes, (UInt32)sizeInBytes);
                if (conflictingDevice.HandleMemoryChanged(memoryWindow))
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessIOControlMemory: conflicting device {1} handled I/O control memory", this, conflictingDevice);
                    return;
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "{0} ProcessIOControlMemory: conflicting device {1} did not handle I/O control memory", this, conflictingDevice);
                    return;
                }
            }
            var memoryActivityHandler = this.madiPortDriver.HandleUnaccountedActivityInMemory;
            if (memoryActivityHandler != null)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} ProcessIOControlMemory: handling unaccounted activity in I/O control memory", this);
                // The fallback receives the port driver, index, memory and offset, but not the
                // size.
                memoryActivityHandler(this.madiPortDriver, index, memory, (UInt32)offsetInBytes);
            }
        }

        internal void InsertControl()
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "ReProcessIOControlMemory()");
            MadiConnector.MemoryController.RefreshListener();
        }

        public override String BuildDeviceName(DeviceDriverBase deviceDriver)
        {
            var host = madiPortDriver.Host;
            // Without an integrated host the name is "UNINTEGRATED"; otherwise the host's short
            // classification comes first, followed by a group, host or range part.
            if (host == null)
                return "UNINTEGRATED";
            var builder = new StringBuilder();
            builder.Append(host.ShortClassification).Append(" ");
            if (madiPortDriver.AssociateWithGroup)
            {
                builder.Append(this.BuildGroupedDeviceName());
            }
            else if (madiPortDriver.AssociateWithHost)
            {
                builder.Append(host.Name).Append(" ").Append(madiPortDriver.IndexOnHost + 1);
            }
            else
            {
                // Example: IndexInRange 0 for a non-grouped, non-host-associated port gives
                // "<classification> 1", and a daisy-chained device at chain index 1 adds ".2".
                builder.Append(madiPortDriver.IndexInRange + 1);
            }

            var chainable = deviceDriver as IDaisyChainable;
            if (chainable != null && chainable.IsDaisyChained)
            {
                builder.Append(string.Format(".{0}", chainable.IndexInChain + 1));
            }

            return builder.ToString();
        }

        public String BuildGroupedDeviceName()
        {
            var regular = AssignerRegularityHelper.ToRegular(AssignerRegularity.PerMadiCard, madiPortDriver.Host.Index);
            PriroraAssert.Assert(AssignerRegularityHelper.IsRegularValid(AssignerRegularity.PerMadiCard, regular));

            var builder = new StringBuilder();
            // Regulars 1 and 2 take prefix "A ", regulars 3 and 4 take "B ", and any other regular
            // gets no prefix.
            if (regular == 1 || regular == 2)
            {
                builder.Append("A ");
            }
            else if (regular == 3 || regular == 4)
            {
                builder.Append("B ");
            }

            var i = madiPortDriver.IndexOnHost + 1;
            // Even regulars shift the one-based port number by 4: regular 2 with IndexOnHost 0
            // gives "A 5", while regular 3 with IndexOnHost 1 gives "B 2".
            if (regular%2 == 0)
            {
                builder.Append(i + 4);
            }
            else
            {
                builder.Append(i);
            }
            return builder.ToString();
        }

        public override System.Collections.Generic.IEnumerable<Classification> SupportedClassifications
        {
            get
            {
                IEnumerable<Classification> enumerable = base.SupportedClassifications;
                enumerable = FilterClassifications(enumerable);
                return enumerable;
            }
        }

        protected override bool DeviceMayBeAttached(DeviceDriverBase device)
        {
            if (device == null)
                return false;
            // Devices past the first position are refused when the current sample rate does not
            // allow daisy chaining.
            if (!AllowsDaisyChaining && device.IndexOnHost > 0)
                return false;
            return base.DeviceMayBeAttached(device);
        }

        private bool HostsDaisyChainableDevice
        {
            get { return HostedDevices.Any(m => m is IDaisyChainable); }
        }

        private IEnumerable<Classification> FilterClassifications(IEnumerable<Classification> classifications)
        {
            PriroraAssert.Assert(classifications != null, "classifications != null");

            // The list is narrowed only when chaining is allowed and a chainable device is already
            // hosted; then only daisy-chainable classifications are offered so that any added
            // device can join the chain.
            if (!AllowsDaisyChaining)
                return classifications;
            if (!HostsDaisyChainableDevice)
                return classifications;
            return classifications.Where(m => m.IsDaisyChainable);
        }

        private void UpdateDaisyChaining()
        {
            var toList = HostedDevices.ToArray();
            // Chaining counts as active only with more than one hosted device, so a single
            // chainable device is marked unchained.
            var daisyChained = toList.Length > 1;
            foreach (var chainable in HostedDevices.OfType<IDaisyChainable>())
            {
                chainable.IsDaisyChained = daisyChained;
            }
        }

        private void UpdateNetworkStatus()
        {
            // Offline setup forces Offline before anything else is looked at.
            if (InOfflineSetup)
            {
                NetworkStatus = NetworkStatus.Offline;
                return;
            }
            if (CopyCondition != null)
            {
                // NotApplicable falls through to the lock check below, Unsafe and Safe decide the
                // status directly, and any other value throws.
                switch (CopyCondition.Status)
                {
                    case RedundantResourcesStatus.NotApplicable:
                        break;

                    case RedundantResourcesStatus.Unsafe:
                        NetworkStatus = NetworkStatus.Offline;
                        return;

                    case RedundantResourcesStatus.Safe:
                        NetworkStatus = NetworkStatus.Online;
                        return;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // Without a deciding redundancy status, only a locked port counts as online.
            NetworkStatus = madiPortDriver.LockStatus == PortLock.Locked ? NetworkStatus.Online : NetworkStatus.Offline;
        }


        public override string ToString()
        {
            return madiPortDriver.ToString();
        }

        private void HandleLockStatusChanged(Object sender, SignalLockEventArgs e)
        {
            this.UpdateNetworkStatus();
        }

        private void HandleSampleRateChanged(Object sender, SampleRateEventArgs e)
        {
            // A new sample rate can change AllowsDaisyChaining and with it the filtered
            // classifications.
            this.OnSupportedClassificationsChanged();
        }

        private void HandleRedundancyStatusChanged(object sender, EventArgs e)
        {
            this.UpdateNetworkStatus();
        }

        private void HandleHostedDevicesChanged(object sender, EventArgs e)
        {
            // Chained flags are updated before classifications are re-announced, because the
            // filter checks the hosted devices.
            UpdateDaisyChaining();
            this.OnSupportedClassificationsChanged();
        }
    }
}
