/*
 * Watches Dante network discovery for one shared environment instance and forwards device events
 * to the rest of the service. For each node callback the base class runs first. Then Dante-enabled
 * Device nodes go to the imported DeviceControlManager and Sdp nodes go to SdpDeviceManager. When
 * the ConMon client changes, it is pushed into every imported DeviceMonitor, and ClientAvailable
 * is raised only once a non-null client exists. MEF creates this as a shared part, and the private
 * constructor refuses a second instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Monitors Dante Devices for changes for service.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(TempestDanteEnvironment))]
    internal sealed class DeviceManager : TempestDanteEnvironment, IProvidesConMonClient
    {
        #region singleton implementation
        private static readonly object StaticLock = new object();
        private static DeviceManager s_instance;

        private DeviceManager()
            : base(MeteringServer.Instance)
        {
            // A second construction throws instead of replacing s_instance, so Instance keeps
            // returning the first object built.
            lock (StaticLock)
            {
                if (s_instance != null)
                    throw new InvalidOperationException(GetType() + " has already been initialised");
                s_instance = this;
            }
        }

        internal static DeviceManager Instance
        {
            get
            {
                lock (StaticLock)
                {
                    // Reading Instance before MEF has built the part trips this assert rather than
                    // creating an instance.
                    PriroraAssert.Assert(s_instance != null, "IODeviceDanteEnvironment Instance used before construction.");
                    return s_instance;
                }
            }
        }
        #endregion

        [Import] private DeviceControlManager DeviceMonitor { get; set; }

        /// <summary>
        /// Metering is on only when the configuration allows it and the base environment also
        /// reports it enabled.
        /// </summary>
        public override bool MeteringIsEnabled => EnvironmentConfigurationSpecifier.Instance.MeteringIsEnabled && base.MeteringIsEnabled;

        protected override bool BrowseForSdps => EnvironmentConfigurationSpecifier.Instance.BrowseForSdps;

        [ImportMany]
        private IEnumerable<DeviceMonitor> DeviceMonitors;

        protected override void HandleConMonClientChanged()
        {
            base.HandleConMonClientChanged();
            // Every monitor gets the new client even when it is null, so a lost client is passed
            // on as well; the event below fires only for a non-null one.
            foreach (var deviceMonitor in DeviceMonitors)
            {
                deviceMonitor.ConnectDatabase(DanteAPI.ConMonClient);
            }
            if (DanteAPI.ConMonClient != null)
            {
                ClientAvailable?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool ProcessDeviceAdded(Device device)
        {
            // Only Dante-enabled devices are passed on; other Device nodes stop after the base
            // handling.
            return device.IsDanteEnabled;
        }

        protected override void ProcessNodeAdded(NetworkNode node)
        {
            base.ProcessNodeAdded(node);

            var devAdded = node as Device;
            if (devAdded != null && ProcessDeviceAdded(devAdded))
            {
                DeviceMonitor.DanteDeviceAdded(devAdded);
            }
        }

        protected override void ProcessNodeModified(NetworkNode node)
        {
            base.ProcessNodeModified(node);
            var devModified = node as Device;
            // A modified node takes the same route as a new one, so DanteDeviceAdded receives the
            // device again each time it changes.
            if (devModified != null && ProcessDeviceAdded(devModified))
            {
                DeviceMonitor.DanteDeviceAdded(devModified);
            }
        }

        protected override void ProcessNodeNetworkStatusChanged(NetworkNode node, PRIRORA.DanteDotNet.Browsing.NodeNetworkStatus nodeNetworkStatus)
        {
            base.ProcessNodeNetworkStatusChanged(node, nodeNetworkStatus);

            Device dev = node as Device;
            if (dev != null)
            {
                if (ProcessDeviceAdded(dev))
                {
                    DeviceMonitor.DanteDeviceChanged(dev, nodeNetworkStatus);
                }
            }
            else
            {
                // Nodes that are neither Device nor Sdp get only the base handling.
                Sdp sdp = node as Sdp;
                if (sdp != null)
                {
                    SdpDeviceManager.UpdateOrBuildSdpDevice(sdp, nodeNetworkStatus);
                }
            }
        }

        [Import]
        private SdpDeviceManager SdpDeviceManager { get; set; }

        #region IProvidesConMonClient implementation

        /// <summary>
        /// The explicit interface members expose the client held by DanteAPI, while ClientAvailable
        /// is public and can be subscribed to without a cast.
        /// </summary>
        Client IProvidesConMonClient.Client => DanteAPI.ConMonClient;

        public event EventHandler ClientAvailable;

        bool IProvidesConMonClient.ClientIsAvailable => DanteAPI.ConMonClientExists;

        #endregion
    }
}
