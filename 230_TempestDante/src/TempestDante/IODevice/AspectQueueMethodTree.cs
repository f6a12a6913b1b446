namespace PRIRORA.TempestDante.IODevice
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using SolteRen;
    using SolteRen.ConMon;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.Metering;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     Integrates native Dante device drivers into Tempest applications.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AspectQueueMethodTree
    {
        /// <summary>
        /// Integration environment used for the device drivers.
        /// </summary>
        private readonly ActivitySerializerMethodTree environment;

        /// <summary>
        /// Import signature constructor.
        /// </summary>
        /// <param name="environment">The integration environment.</param>
        [ImportingConstructor]
        private AspectQueueMethodTree([Import] ActivitySerializerMethodTree environment)
        {
            this.environment = environment;
        }

        /// <summary>
        /// Trace message source for this class.
        /// </summary>
        private static readonly TraceSource TraceSource = new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceDriverIntegrator");

        /// <summary>
        /// Configures the Tempest device matching the specified <see cref="DanteDeviceDriver"/> instance.
        /// No connection to the device will be attempted.
        /// </summary>
        /// <param name="deviceDriver"><see cref="DanteDeviceDriver"/> instance with which to configure its exemplar in the Tempest environment.</param>
        /// <param name="origin">The origin of the device</param>
        /// <returns>
        ///     <c>true</c> if the instance of <paramref name="deviceDriver"/> is successfully integrated into the Tempest environment; otherwise <c>false</c>.
        /// </returns>
        public bool RebuildServer(DanteDeviceDriver deviceDriver, DeviceOrigin origin)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            // Only a trace is written; execution carries on, and the integration handler then
            // fails on the null driver.
            if(deviceDriver == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
            }

            using (var ce = new IntegrationHandler(deviceDriver, origin, this.environment))
            {
                return ce.Integrate();
            }
        }

        /// <summary>
        /// Updates a <see cref="DanteDeviceDriver"/> instance with the browsed device properties and configures it.
        /// </summary>
        public bool CheckDatabase(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            // Browsed properties are applied first, since Configure returns false for a driver
            // that has not been browsed.
            deviceDriver.DisposeImageAndPublishLine(browsedDeviceProperties);

            using (var configurationPusher = new ConfigurationHandler(deviceDriver, this.environment))
            {
                return configurationPusher.Configure();
            }
        }

        /// <summary>
        /// Handles integration of a device driver into the environment.
        /// </summary>
        private sealed class IntegrationHandler : DisposableObject
        {
            /// <summary>
            /// Driver to be integrated into the environment.
            /// </summary>
            private DanteDeviceDriver deviceDriver;

            private readonly DeviceOrigin origin;

            /// <summary>
            /// Environment into which the driver is integrated.
            /// </summary>
            private ActivitySerializerMethodTree environment;

            /// <summary>
            ///     Initializes a new instance of the <see cref="IntegrationHandler"/> class.
            /// </summary>
            /// <param name="deviceDriver">Instance implementing <see cref="DanteDeviceDriver"/> to integrate into the environment.</param>
            /// <param name="origin">The origin of the device</param>
            /// <param name="environment">The environment into which to integrate <paramref name="deviceDriver"/>.</param>
            public IntegrationHandler(
                DanteDeviceDriver deviceDriver, 
                DeviceOrigin origin,
                ActivitySerializerMethodTree environment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(environment != null, "environment != null");

                if (deviceDriver == null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
                }

                if (environment == null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Integration Environment is Null.");
                }

                this.deviceDriver = deviceDriver;
                this.origin = origin;

                this.environment = environment;
            }

            /// <summary>
            /// Integrates the device driver into the environment.
            /// </summary>
            /// <returns><c>true</c> if this object successfully integrated, else <c>false</c>.</returns>
            public bool Integrate()
            {
                // If the driver cannot join the environment, grouping, subscription and metering
                // are all skipped.
                if (!this.deviceDriver.IntegrateIntoEnvironment(this.environment.ReplaceDomain))
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Device driver for {0} failed to integrate into environment.",
                        this.deviceDriver.Name);
                    return false;
                }

                // The order matters: the driver's NetHost must exist before it is grouped, and
                // grouping comes before subscribing and metering.
                this.AssignToGroup();
                this.ConfigureSubscription();
                using (var configurationPusher = new ConfigurationHandler(this.deviceDriver, this.environment))
                {
                    // A false result from Configure, meaning not yet browsed or metering not set
                    // up, does not count as an integration failure.
                    configurationPusher.Configure();
                }

                return true;
            }

            /// <summary>
            /// Attach the device driver's NetHost to a group.
            /// </summary>
            private void AssignToGroup()
            {
                // The group is chosen from the origin, so browsed and settings-built drivers can
                // end up in different groups.
                GroupingID groupId = GroupingIdsProvider.Instance.GetGroupingId(this.origin);
                // The cast assumes NetHost is a Domain; any other host type throws
                // InvalidCastException here.
                this.environment.ReplaceDomain.Services.Get<NetManager>()
                    .Domains.AssignToGroup(((Domain)this.deviceDriver.NetHost).Address, groupId);
            }

            /// <summary>
            /// Enables pub/sub with the Dante device.
            /// </summary>
            private void ConfigureSubscription()
            {
                // Subscribing is skipped when the inner integrator's ListStream flag is set;
                // otherwise ConMonClient must already have been supplied.
                if (this.environment.OrderMenu)
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Configuring {0} subscription for {1}.",
                        ChannelType.Mono,
                        this.deviceDriver.Name);
                    this.environment.ConMonClient.DeviceChannelSubscriber.Subscribe(
                        new SubscriptionRequest(
                            ChannelType.Mono,
                            this.deviceDriver.Name));
                }
            }

            /// <summary>
            /// Dispose of managed resources.
            /// </summary>
            /// <param name="canDisposeManagedResources"><c>true</c> if managed resources can be disposed; otherwise <c>false</c>.</param>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        // Only references are dropped here; the driver and environment themselves
                        // are not disposed, because the caller still owns them.
                        this.deviceDriver = null;
                        this.environment = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }

        /// <summary>
        /// Handles configuration of a browsed device driver.
        /// </summary>
        private sealed class ConfigurationHandler : DisposableObject
        {
            /// <summary>
            /// Driver to be configured.
            /// </summary>
            private DanteDeviceDriver deviceDriver;

            /// <summary>
            /// Environment containing the driver.
            /// </summary>
            private ActivitySerializerMethodTree environment;

            /// <summary>
            ///     Initializes a new instance of the <see cref="ConfigurationHandler"/> class.
            /// </summary>
            /// <param name="deviceDriver">Instance implementing <see cref="DanteDeviceDriver"/> to configure in the environment.</param>
            /// <param name="environment">The environment containing the device driver.</param>
            public ConfigurationHandler(DanteDeviceDriver deviceDriver, ActivitySerializerMethodTree environment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(environment != null, "environment != null");

                this.deviceDriver = deviceDriver;
                this.environment = environment;
            }

            /// <summary>
            /// Configures a Tempest device driver from a browsed Dante device.
            /// </summary>
            /// <returns><c>true</c> if the device was configured; otherwise <c>false</c>.</returns>
            public bool Configure()
            {
                // Only browsed drivers are configured, since metering needs the Dante device id
                // and channel ranges.
                if (!this.deviceDriver.HasBeenBrowsed)
                {
                    return false;
                }

                this.ConfigureMetering();
                return true;
            }

            private void ConfigureMetering()
            {
                // While the metering server is stopped, configuration still counts as successful
                // and no metering client is added.
                if (!MeteringServer.Instance.IsStarted)
                {
                    return;
                }

                DeviceId danteDeviceId = this.deviceDriver.DanteDeviceId;
                PriroraAssert.Assert(danteDeviceId != null, "danteDeviceId != null");
                // A connect failure is only traced and does not change Configure's result.
                if (!MeteringServer.Instance.ConnectClient(new NetworkLoaderMethodTree(this.deviceDriver, danteDeviceId, this.deviceDriver.DanteChannelRanges)))
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Failed to configure channel metering for Dante device \"{0}\".",
                        this.deviceDriver.Name);
                }
            }

            /// <summary>
            /// Dispose of managed resources.
            /// </summary>
            /// <param name="canDisposeManagedResources"><c>true</c> if managed resources can be disposed; otherwise <c>false</c>.</param>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        this.deviceDriver = null;
                        this.environment = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }
    }
}
