namespace PRIRORA.TempestDante.IODevice
{
    using SolteRen.Browsing;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.Metering;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    /// <summary>
    /// IoDevice's Dante Environment supporting Device emulation.
    /// </summary>
    /// <remarks>MEF uses this class to create the singleton instance.</remarks>
    [Export((typeof(TempestDanteEnvironment)))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class IoDeviceDanteEnvironment : TempestDanteEnvironment, IProvidesConMonClient
    {
        /// <summary>
        ///     The handler of Dante enabled devices found on the network.
        /// </summary>
        [Import]
        private EmulatorDictionaryViewOptions browsedDeviceHandler;

        /// <summary>
        ///     The consumers of the ConMon client.
        /// </summary>
        [ImportMany]
        private IEnumerable<DockingPaneSetDriveConverter> conMonClientConsumers;

        /// <summary>
        ///     The SDP device manager.
        /// </summary>
        private SdpDeviceManager sdpDeviceManager;

        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static IoDeviceDanteEnvironment instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="IoDeviceDanteEnvironment"/> class.
        /// Constructs and initialises the Singleton instance.
        /// </summary>
        private IoDeviceDanteEnvironment()
            : base(MeteringServer.Instance)
        {
            // MEF is asking us for the singleton instance. Lock the object so that the check below really is thread safe.
            lock (instanceLock)
            {
                // ... and if the instance is already set, we don't have a singleton any more.
                if (instance != null)
                {
                    // MEF creates this part once because of the Shared creation policy; a second
                    // construction means the singleton rule was broken, so it fails instead of
                    // silently replacing the first instance.
                    throw new InvalidOperationException(this.GetType() + " has already been initialised");
                }

                // Set under the lock so that Instance never observes a half-published value and
                // two constructors cannot both pass the null check.
                instance = this;
            }
        }

        /// <summary>
        ///     Lock for the IoDeviceDanteEnvironment Singleton instance.
        /// </summary>
        private static readonly object instanceLock = new object();

        /// <summary>
        ///     Occurs when client is available.
        /// </summary>
        public event EventHandler ClientAvailable;

        /// <summary>
        ///     Gets or sets the SDP device manager.
        /// </summary>
        /// <value>The SDP device manager.</value>
        [Import]
        private SdpDeviceManager SdpDeviceManager
        {
            get
            {
                return sdpDeviceManager;
            }

            set
            {
                sdpDeviceManager = value;
            }
        }

        /// <summary>
        /// Gets the Singleton instance.
        /// </summary>
        /// <value>
        /// The Singleton instance.
        /// </value>
        internal static IoDeviceDanteEnvironment Instance
        {
            get
            {
                lock (instanceLock)
                {
                    // Only an assertion: if the instance is read before MEF has composed it, the
                    // getter still returns null after the assert.
                    PriroraAssert.Assert(instance != null, "IODeviceDanteEnvironment Instance used before construction.");
                    return instance;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="Metering.MeteringServer"/> is enabled by this IoDeviceDanteEnvironment.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if <see cref="Metering.MeteringServer"/> is enabled by this IoDeviceDanteEnvironment;
        /// otherwise <see langword="false"/>.
        /// </value>
        /// <remarks>
        /// Metering is disabled when the environment configuration disables it,
        /// and cannot be enabled if the <see cref="Metering.MeteringServer"/> did not successfully initialise.
        /// </remarks>
        public override bool MeteringIsEnabled
        {
            get
            {
                // The configuration switch is checked first, so metering stays off even when the
                // base reports the metering server as initialised.
                if (!EnvironmentConfigurationSpecifier.Instance.MeteringIsEnabled)
                {
                    return false;
                }

                return base.MeteringIsEnabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TempestDanteEnvironment"/> should browse for SDP documents.
        /// </summary>
        /// <value><see langword="true"/> if browsing for SDP; otherwise, <see langword="false"/>.</value>
        protected override bool BrowseForSdps
        {
            get { return EnvironmentConfigurationSpecifier.Instance.BrowseForSdps; }
        }

        /// <summary>
        ///     Called when the ConMon client changes.
        /// </summary>
        protected override void HandleConMonClientChanged()
        {
            // The base runs first so that DanteAPI.ConMonClient already holds the new client
            // before consumers receive it.
            base.HandleConMonClientChanged();

            // Every consumer gets the current client, including null when the client goes away, so
            // each one can drop its old reference.
            foreach (var consumer in conMonClientConsumers)
            {
                consumer.ReplacePage(DanteAPI.ConMonClient);
            }

            // Observers hear about it only when a client exists; losing the client raises no
            // event.
            if (DanteAPI.ConMonClient != null)
            {
                // Notify any observers
                this.ClientAvailable?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Indication whether the given device should be added.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if device  should be added; otherwise, <see langword="false"/>.
        /// </returns>
        private bool ShouldAddDevice(Device device)
        {
            // Only Dante-enabled devices are passed to the browsed-device handler; other devices
            // are still processed by the base.
            return device.IsDanteEnabled;
        }

        /// <summary>
        /// This is the default processing for a <see cref="NetworkNode"/> that this instance has just added to the
        /// network.
        /// Subclasses that wish to do additional processing should override this method,
        /// and call the base implementation.
        /// </summary>
        /// <param name="node">
        /// The node that was added.
        /// </param>
        protected override void ProcessNodeAdded(NetworkNode node)
        {
            base.ProcessNodeAdded(node);

            var device = node as Device;
            // Non-device nodes fail the cast and are ignored here.
            if (device != null && this.ShouldAddDevice(device))
            {
                this.browsedDeviceHandler.CleanAspect(device);
            }
        }

        /// <summary>
        /// This is the default processing for a <see cref="NetworkNode"/> that this instance has just modified.
        /// Subclasses that wish to do additional processing should override this method,
        /// and call the base implementation.
        /// </summary>
        /// <param name="node">
        /// The node that was modified.
        /// </param>
        protected override void ProcessNodeModified(NetworkNode node)
        {
            base.ProcessNodeModified(node);

            var device = node as Device;
            // Unlike an add, a modification reaches the handler only while the device is still in
            // contact.
            if (device != null && device.InContact && this.ShouldAddDevice(device))
            {
                this.browsedDeviceHandler.CleanAspect(device);
            }
        }

        /// <summary>
        /// This is the default processing for a <see cref="NetworkNode"/> that has just had its
        /// <see cref="NodeNetworkStatus"/> changed.
        /// Subclasses that wish to do additional processing should override this method,
        /// and call the base implementation.
        /// </summary>
        /// <param name="node">
        /// The node whose <see cref="NodeNetworkStatus"/> changed.
        /// </param>
        /// <param name="nodeNetworkStatus">
        /// The new network status.
        /// </param>
        protected override void ProcessNodeNetworkStatusChanged(NetworkNode node, NodeNetworkStatus nodeNetworkStatus)
        {
            base.ProcessNodeNetworkStatusChanged(node, nodeNetworkStatus);

            var device = node as Device;
            if (device != null)
            {
                if (this.ShouldAddDevice(device))
                {
                    this.browsedDeviceHandler.SortVector(device, nodeNetworkStatus);
                }

                // A device never falls through to the Sdp branch, even when it is not
                // Dante-enabled.
                return;
            }

            var sdp = node as Sdp;
            if (sdp != null)
            {
                // Goes through the imported property, so it depends on MEF having filled
                // SdpDeviceManager before status changes arrive.
                this.SdpDeviceManager.UpdateOrBuildSdpDevice(sdp, nodeNetworkStatus);
            }
        }

        /// <summary>
        /// Gets the ConMon Client.
        /// </summary>
        /// <value>The client.</value>
        Client IProvidesConMonClient.Client
        {
            get { return DanteAPI.ConMonClient; }
        }

        /// <summary>
        /// Gets a value indicating whether ConMon client is available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if ConMon client is available; otherwise, <c>false</c>.
        /// </value>
        bool IProvidesConMonClient.ClientIsAvailable
        {
            get { return DanteAPI.ConMonClientExists; }
        }
    }
}
