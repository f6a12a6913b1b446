/*
 * Acts as the single shared TempestDanteEnvironment exported through MEF. The constructor
 * registers the instance under a lock and throws if one already exists, and ExitConfig hands that
 * instance out. Node events are narrowed to Dante-enabled Device nodes, which go to deviceTracker,
 * and to Sdp nodes, which go to SdpDeviceManager. A ConMon client change calls ClearView on every
 * consumer and then raises ClientAvailable when a client exists. The IProvidesConMonClient members
 * forward to DanteAPI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AssignerLib;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Browsing;
using SolteRen.Browsing;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     This class ensures that the environment object is initialised only once, and provides static-style access to
    ///     that instance.
    /// </summary>
    [Export(typeof(TempestDanteEnvironment))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NodeDictionaryActivityQueue : TempestDanteEnvironment, IProvidesConMonClient
    {
        /// <summary>
        /// MEF fills these imports after the constructor has run.
        /// </summary>
        [Import]
        private EditorManagerToolboxSite deviceTracker;

        /// <summary>
        /// Holds every exported FileAttributeActivityQueue, each of which is handed the new client
        /// in HandleConMonClientChanged.
        /// </summary>
        [ImportMany]
        private IEnumerable<FileAttributeActivityQueue> conMonClientConsumers;
        [Import]
        private SdpDeviceManager SdpDeviceManager { get; set; }

        private static NodeDictionaryActivityQueue sInstance;

        /// <summary>
        /// CreationPolicy.Shared asks MEF for one instance, and the sInstance check enforces it: a
        /// second construction throws InvalidOperationException.
        /// </summary>
        private NodeDictionaryActivityQueue()
            : base(MeteringServer.Instance)
        {
            lock (sInstanceLock)
            {
                if (sInstance != null)
                {
                    throw new InvalidOperationException((GetType() + " has already been initialised"));
                }
                sInstance = this;
            }
        }

        internal static NodeDictionaryActivityQueue ExitConfig
        {
            get
            {
                lock (sInstanceLock)
                {
                    // Callers must not read this before MEF has constructed the environment.
                    PriroraAssert.Assert(sInstance != null, 
                        "IODeviceDanteEnvironment Instance used before construction.");
                    return sInstance;
                }
            }
        }
        /// <summary>
        /// Guards both the registration in the constructor and the read in ExitConfig.
        /// </summary>
        private static readonly object sInstanceLock = new object();

        /// <summary>
        ///     Indicates whether or not metering server is enabled.
        /// </summary>
        public override bool MeteringIsEnabled
        {
            get
            {
                // Metering is enabled only when both the configuration flag and the base class
                // allow it.
                return (EnvironmentConfigurationSpecifier.Instance.MeteringIsEnabled &&
                        base.MeteringIsEnabled);
            }
        }

        protected override bool BrowseForSdps
        {
            get
            {
                return EnvironmentConfigurationSpecifier.Instance.BrowseForSdps;
            }
        }

        /// <summary>
        ///  Called when the ConMon client has changed.
        /// </summary>
        protected override void HandleConMonClientChanged()
        {
            base.HandleConMonClientChanged();

            // Every consumer is called with the current client even when that client is null, so
            // consumers must accept null.
            foreach (FileAttributeActivityQueue component in conMonClientConsumers)
            {
                component.ClearView(DanteAPI.ConMonClient);
            }

            // ClientAvailable is raised only for a non-null client, after all consumers have been
            // updated.
            if (DanteAPI.ConMonClient != null)
            {
                ClientAvailable?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool IsInPartition(Device device)
        {
            // Partition membership here means only that the device is Dante-enabled.
            return device.IsDanteEnabled;
        }

        /// <summary>
        ///     Called when a node is added, specifically if the node is in our partition.
        /// </summary>
        protected override void ProcessNodeAdded(NetworkNode node)
        {
            base.ProcessNodeAdded(node);
            var device = node as Device;
            if (device != null && IsInPartition(device))
            {
                deviceTracker.FreeCondition(device);
            }
        }

        /// <summary>
        ///     Called when a node is modified, specifically if the node is in our partition.
        /// </summary>
        protected override void ProcessNodeModified(NetworkNode node)
        {
            base.ProcessNodeModified(node);
            var device = node as Device;
            // Unlike ProcessNodeAdded, a modified device is also passed on only when it is in
            // contact.
            if (device != null && device.InContact && IsInPartition(device))
            {
                deviceTracker.FreeCondition(device);
            }
        }

        /// <summary>
        ///     Called when a node's network status changes.
        /// </summary>
        protected override void ProcessNodeNetworkStatusChanged(NetworkNode node,
                                                                NodeNetworkStatus nodeNetworkStatus)
        {
            base.ProcessNodeNetworkStatusChanged(node, nodeNetworkStatus);
            var device = node as Device;
            // A non-Dante Device is ignored and never reaches the Sdp branch. Sdp nodes are
            // handled with no partition check.
            if (device != null)
            {
                if (IsInPartition(device))
                {
                    deviceTracker.ConnectEmulator(device, nodeNetworkStatus);
                }
            }
            else
            {
                var sdp = node as Sdp;
                if (sdp != null)
                {
                    SdpDeviceManager.UpdateOrBuildSdpDevice(sdp, nodeNetworkStatus);
                }
            }
        }

        #region ClientAvailable
        /// <summary>
        ///     Called when the Dante API ConMon client has become available for use.
        /// </summary>
        public event EventHandler ClientAvailable;
        #endregion ClientAvailable

        #region ConMonClient

        Client IProvidesConMonClient.Client
        {
            get { return DanteAPI.ConMonClient; }
        }

        bool IProvidesConMonClient.ClientIsAvailable
        {
            // Availability comes from ConMonClientExists rather than from a null check on Client.
            get { return DanteAPI.ConMonClientExists; }
        }

        #endregion ConMonClient
    }
}
