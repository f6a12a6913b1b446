/*
 * Keeps the SDP devices keyed by small integer indices and publishes the list to displays after
 * every change. Once imports are satisfied it subscribes to snapshot loads and adds a device for
 * each online host classified as SDP, and it does so again after each snapshot.
 * UpdateOrBuildSdpDevice handles discovered SDP descriptors, matching existing devices by Guid.
 * All reads and writes of the dictionary happen inside actions enqueued on DriverOperationQueue.
 * The optional routing integrator is told about every device added and about each status update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using SolteRen.Browsing;
// ReSharper disable UnusedAutoPropertyAccessor.Local

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Maintains all SDP devices. When a snapshot is loaded it creates a device for each online SDP host. Whenever a new
    /// SDP is discovered the manager either creates a new device or finds the matching device and updates it.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class SdpDeviceManager : IPartImportsSatisfiedNotification
    {
        #region Static Fields

        /// <summary>
        /// Backing field for Instance, set by the constructor each time an instance is created.
        /// </summary>
        private static SdpDeviceManager instance;

        #endregion

        #region Private Fields

        /// <summary>
        /// AllowDefault lets composition leave this null, which is why each use is
        /// null-conditional.
        /// </summary>
        [Import(AllowDefault = true)]
        private IIntegratesSdpDevicesIntoRouting routingIntegrator;

        /// <summary>
        /// Maps an index to a device; indices are reused after removal because allocation takes the
        /// lowest free key.
        /// </summary>
        private readonly Dictionary<int, SdpDevice> sdpDevicesByIndex;
        private readonly global::PRIRORA.TempestDante.IODevice.DirectoryDesignerDriveConverter sdpDeviceListFunction;

        #endregion

        #region Constructors

        internal SdpDeviceManager()
        {
            sdpDevicesByIndex = new Dictionary<int, SdpDevice>();
            sdpDeviceListFunction = new global::PRIRORA.TempestDante.IODevice.DirectoryDesignerDriveConverter();

            Instance = this;
        }

        #endregion

        #region Static Properties

        public static SdpDeviceManager Instance
        {
            get { return instance; }
            private set { instance = value; }
        }

        #endregion

        #region Private Properties

        private Dictionary<int, SdpDevice> SdpDevicesByIndex => sdpDevicesByIndex;

        private global::PRIRORA.TempestDante.IODevice.DirectoryDesignerDriveConverter SdpDeviceListFunction => sdpDeviceListFunction;

        #endregion

        #region IPartImportsSatisfiedNotification Members

        /// <summary>
        /// Subscribes before the first pass, so later snapshot loads repeat the host scan.
        /// </summary>
        public void OnImportsSatisfied()
        {
            NetManager.Instance.Snapshotter.LoadedSnapshot += OnLoadedSnapshot;
            AddSdpDevicesForOnlineHosts();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// When a new SDP is discovered the manager either creates a new device or finds the matching device and updates it.
        /// </summary>
        public void UpdateOrBuildSdpDevice(Sdp sdp, NodeNetworkStatus nodeNetworkStatus)
        {
            DriverOperationQueue.Instance.EnqueueAction(
                delegate
                {
                    // Matching uses the SDP Guid, so a rediscovered stream updates its device
                    // instead of creating a duplicate.
                    SdpDevice existingDevice = SdpDevicesByIndex.Values.FirstOrDefault(existing => existing.Guid.Equals(sdp.Guid));

                    // Existing devices are updated whatever the status, including offline.
                    if (existingDevice != null)
                    {
                        // Update the existing node.
                        existingDevice.UpdateFromSdp(sdp, nodeNetworkStatus);
                        routingIntegrator?.UpdateRoutingData(existingDevice, nodeNetworkStatus);
                    }
                    else if (nodeNetworkStatus == NodeNetworkStatus.Online)
                    {
                        const int maxValue = Int32.MaxValue;
                        // Takes the lowest unused index; for existing keys {0, 1, 3} the new
                        // device gets 2.
                        int index = Enumerable.Range(0, maxValue)
                            .First(candidate => !SdpDevicesByIndex.ContainsKey(candidate));

                        var device = new SdpDevice(sdp);

                        SdpDevicesByIndex.Add(index, device);

                        routingIntegrator?.IntegrateIntoRouting(device);
                        routingIntegrator?.UpdateRoutingData(device, nodeNetworkStatus);
                    }

                    // Publishes the whole dictionary after every queued action, changed or not.
                    SdpDeviceListFunction.ConnectDevice(SdpDevicesByIndex);
                });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates an SDP device for the host unless one already exists.
        /// </summary>
        private void AddSdpDeviceForHost(Host host)
        {
            DriverOperationQueue.Instance.EnqueueAction(
                delegate
                {
                    // Hosts are compared with ==, so each host gets at most one device here, and
                    // rescans after snapshots skip hosts already added.
                    if (SdpDevicesByIndex.Values.Any(existing => existing.Host == host))
                    {
                        return;
                    }

                    {
                        const int maxValue = Int32.MaxValue;
                        int index = Enumerable.Range(0, maxValue)
                            .First(candidate => !SdpDevicesByIndex.ContainsKey(candidate));

                        var device = new SdpDevice(host);

                        SdpDevicesByIndex.Add(index, device);

                        routingIntegrator?.IntegrateIntoRouting(device);
                        // The routing status is derived from the host's NetStatus through
                        // PublishDeployment, unlike UpdateOrBuildSdpDevice, which passes its
                        // status argument straight through.
                        routingIntegrator?.UpdateRoutingData(device, ProcessDictionaryActivityQueue.PublishDeployment(host.NetStatus));
                    }

                    SdpDeviceListFunction.ConnectDevice(SdpDevicesByIndex);
                });
        }

        private void OnLoadedSnapshot(object sender, EventArgs e)
        {
            AddSdpDevicesForOnlineHosts();
        }

        private void AddSdpDevicesForOnlineHosts()
        {
            // Filters to hosts whose classification equals SdpDevice.Classification and whose
            // status is Online; each one queues its own action.
            foreach (Host host in NetManager
                .Instance
                .Hosts
                .AllHosts
                .Where(candidate => candidate.Classification.Equals(SdpDevice.Classification) && candidate.NetStatus == NetworkStatus.Online))
            {
                AddSdpDeviceForHost(host);
            }
        }

        #endregion
    }
}
