/*
 * Reports one device's bandwidth usage per signal direction, read from that device's node in the
 * route streamer. It refreshes when the device's dual-domain routes change, when the reinitialiser
 * reports a routing resource change, when a streaming node registers for this host ID, or when
 * HandleSampleRateChanged is called. Each refresh replaces Usage, which raises UsageChanged only
 * on a real change.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteRouting.AutoAdjustment;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting.Reporting
{
    public class DeviceResourcesUsageReporter : IReportsDualDomainDeviceResourcesUsage
    {
        #region Instance Members
        private readonly DeviceDualDomainRoutesReporter _deviceDualDomainRoutesReporter;

        private ResourcesUsage _resourcesUsage = ResourcesUsage.None;
        #endregion

        public DeviceResourcesUsageReporter(DeviceDualDomainRoutesReporter deviceDualDomainRoutesReporter, DanteRoutesReinitialiser danteRoutesReinitialiser)
        {
            _deviceDualDomainRoutesReporter = deviceDualDomainRoutesReporter;
            Singleton<RouteStreamer>.Instance.RegisteredStreamingNode += HandleStreamingNodeRegistered;
            deviceDualDomainRoutesReporter.RoutesChanged += HandleRoutesChanged;
            danteRoutesReinitialiser.RoutingResourceChanged += (sender, addressEventAgrs) => RefreshReportedUsageOfResources();
            // This first refresh runs during construction and can read the virtual
            // MaximumBandwidth, so an override runs before a derived constructor body and cannot
            // rely on fields set there.
            RefreshReportedUsageOfResources();
        }

        #region IReportsDualDomainDeviceResourcesUsage Members

        public HostID DeviceHostId { get { return _deviceDualDomainRoutesReporter.DeviceHostId; } }

        public virtual uint MaximumBandwidth
        {
            // The property is virtual so a derived reporter can supply a capacity. Here it only
            // feeds the zero usage reported while no streaming node exists.
            get { return 0; }
        }

        #endregion

        #region IReportsDualDomainResources Members

        public virtual ResourcesUsage Usage
        {
            get { return _resourcesUsage; }
            protected set
            {
                PriroraAssert.Assert(value != null, "ResourcesUsage Usage set to null, invalid.");
                // Equal usage is dropped so that overlapping triggers do not repeat UsageChanged.
                if (_resourcesUsage.Equals(value)) return;
                _resourcesUsage = value;
                RaiseUsageChanged();
            }
        }

        public event EventHandler UsageChanged;

        private void RaiseUsageChanged()
        {
            EventHandler handler = UsageChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        #region Private Methods

        protected void RefreshReportedUsageOfResources()
        {
            // The node is looked up on every refresh because it may not exist yet;
            // HandleStreamingNodeRegistered triggers another refresh once it appears.
            var streamingNode = Singleton<RouteStreamer>.Instance.LookupNode(_deviceDualDomainRoutesReporter.DeviceHostId);
            // With no streaming node yet, both directions report 0 in use against
            // MaximumBandwidth, so callers always get an Rx and a Tx entry.
            Usage = streamingNode == null ? new ResourcesUsage(GetZeroUsage()) : new ResourcesUsage(streamingNode.GetBandwidthUsages(DanteCommunicationsProtocol.Instance));
        }

        private Dictionary<SignalFlows, BandwidthUsage> GetZeroUsage()
        {
            return new Dictionary<SignalFlows, BandwidthUsage>
            {
                {SignalFlows.Rx, new BandwidthUsage(0, MaximumBandwidth)},
                {SignalFlows.Tx, new BandwidthUsage(0, MaximumBandwidth)}
            };
        }

        private void HandleRoutesChanged(object sender, EventArgs e)
        {
            RefreshReportedUsageOfResources();
        }

        private void HandleStreamingNodeRegistered(object sender, RegistrationEventArgs<HostID> registrationEventArgs)
        {
            // Registrations for other devices are ignored.
            if (registrationEventArgs.Item == DeviceHostId) RefreshReportedUsageOfResources();
        }

        public void HandleSampleRateChanged()
        {
            RefreshReportedUsageOfResources();
        }
        #endregion
    }
}
