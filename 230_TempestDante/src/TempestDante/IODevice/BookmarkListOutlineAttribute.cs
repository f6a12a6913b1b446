namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using SolteRen;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.DanteBrineLinVendor.Device;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.ConMon;
    using SolteRen.ConMon;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.SolraLor;
    using Metering;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BookmarkListOutlineAttribute
    {
        /// <summary>
        /// Object encapsulating the environment platform services that the device driver integration can use.
        /// </summary>
        private readonly PartitionListOutlineAttribute environment;

        [ImportingConstructor]
        private BookmarkListOutlineAttribute(PartitionListOutlineAttribute environment)
        {
            this.environment = environment;
        }

        private static readonly TraceSource traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceDriverIntegrator");

        /// <summary>
        /// Attempts to integrate the specified <see cref="DanteDeviceDriver"/> into the system, using the specified
        /// environment.
        /// </summary>
        /// <param name="deviceDriver">The <see cref="DanteDeviceDriver"/> to be integrated.</param>
        /// <param name="deviceOrigin">Location from which device originates.</param>
        /// <returns><b>true</b> if the <see cref="DanteDeviceDriver"/> could be integrated, <b>false</b> otherwise.</returns>
        public bool ShowNetwork(DanteDeviceDriver deviceDriver, DeviceOrigin deviceOrigin)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            // The assert alone does not stop execution, so a null driver is traced here and then
            // the integrator constructor runs anyway.
            if (deviceDriver == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
            }
            using (var deviceDriverIntegrator = new DanteDeviceIntegrator(deviceDriver, deviceOrigin, environment))
            {
                return deviceDriverIntegrator.Integrate();
            }
        }

        /// <summary>
        /// Attempts to re-integrate the specified <see cref="DanteDeviceDriver"/> into the system using its
        /// environment, after its attributes were updated based upon the data contained in a
        /// <see cref="BrowsedDevice"/>.
        /// The re-integration actually does the post-processing on a device subsequent to an update.
        /// </summary>
        /// <param name="deviceDriver">The <see cref="DanteDeviceDriver"/> to be re-integrated.</param>
        /// <param name="browsedDeviceProperties">The <see cref="BrowsedDeviceProperties"/> data of the
        /// <see cref="BrowsedDevice"/> that corresponds to the specified driver.</param>
        /// <returns><b>true</b> if the <see cref="DanteDeviceDriver"/> could be updated, <b>false</b> otherwise.</returns>
        public bool AttachWindow(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            deviceDriver.IncreaseWindowAndReplacePage(browsedDeviceProperties);

            using (var dikDriveIntegrator = new PriroraTempestDeviceIntegrator(deviceDriver, environment))
            {
                return dikDriveIntegrator.Process();
            }
        }

        /// <summary>
        /// Device driver integrator dedicated to NIH architecture.
        /// </summary>
        private sealed class DanteDeviceIntegrator : DisposableObject
        {
            #region Fields

            /// <summary>
            /// <see cref="DanteDeviceDriver"/> to be processed.
            /// </summary>
            private DanteDeviceDriver driver;

            /// <summary>
            /// <see cref="DeviceOrigin"/> from where the <see cref="DanteDeviceDriver"/> originates.
            /// </summary>
            private readonly DeviceOrigin origin;

            /// <summary>
            /// Object encapsulating the environment platform services that the device driver integration can use.
            /// </summary>
            private PartitionListOutlineAttribute integrationEnvironment;

            #endregion

            /// <summary>
            /// Initializes a new instance of the <see cref="DanteDeviceIntegrator"/> class.
            /// </summary>
            /// <param name="deviceDriver"><see cref="DanteDeviceDriver"/> to be integrated.</param>
            /// <param name="deviceOrigin">Location from where the device driver originates.</param>
            /// <param name="environment">Object encapsulating the environment for the device driver.</param>
            public DanteDeviceIntegrator(
                DanteDeviceDriver deviceDriver,
                DeviceOrigin deviceOrigin,
                PartitionListOutlineAttribute environment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(environment != null, "environment != null");
                if (deviceDriver == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
                }
                if (environment == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Integration Environment is Null.");
                }

                driver = deviceDriver;
                origin = deviceOrigin;
                integrationEnvironment = environment;
            }

            /// <summary>
            /// Integrates the <see cref="DanteDeviceDriver"/> into the environment specified at construction.
            /// </summary>
            /// <returns><b>true</b> if the <see cref="DanteDeviceDriver"/> could be integrated, <b>false</b> otherwise.</returns>
            public bool Integrate()
            {
                // When environment integration fails the later steps are skipped, so the group,
                // subscription and metering are never set up.
                if (!driver.IntegrateIntoEnvironment(integrationEnvironment.CopyControl))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Device driver for {0} failed to integrate into environment.",
                        driver.Name);
                    return false;
                }

                // Group assignment uses the driver's net host address, so it must come after
                // environment integration has given the driver one.
                SetNetworkGroup();
                SubscribeIfRequired();
                using (var nodeTokenIntegrator = new PriroraTempestDeviceIntegrator(
                    driver,
                    integrationEnvironment))
                {
                    // The result of metering setup is ignored here; the integration counts as
                    // successful even when the driver has not been browsed.
                    nodeTokenIntegrator.Process();
                }

                return true;
            }

            /// <summary>
            /// Sets the network group for the device associated with the specified <see cref="DanteDeviceDriver"/>.
            /// </summary>
            private void SetNetworkGroup()
            {
                GroupingID groupingId = GroupingIdsProvider.Instance.GetGroupingId(origin);
                integrationEnvironment.CopyControl.Services.Get<NetManager>().Domains.AssignToGroup(driver.NetHost.Address, groupingId);
            }

            /// <summary>
            /// Subscribes the device if required.
            /// </summary>
            private void SubscribeIfRequired()
            {
                // Receiver channels are subscribed only when ConMon channel monitoring is enabled.
                if (integrationEnvironment.SelectAddin)
                {
                    integrationEnvironment.ConMonClient.DeviceChannelSubscriber.Subscribe(
                        new SubscriptionRequest(ChannelType.Receiver, driver.Name));
                }
            }

            /// <summary>
            /// Dropping the references lets the driver and environment be collected even if the
            /// integrator is kept alive; nothing is disposed here.
            /// </summary>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        driver = null;
                        integrationEnvironment = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }

        /// <summary>
        /// Device driver integrator dedicated to the SSRC Template architecture.
        /// </summary>
        private sealed class PriroraTempestDeviceIntegrator : DisposableObject
        {
            #region Fields

            /// <summary>
            /// <see cref="DanteDeviceDriver"/> to be processed.
            /// </summary>
            private DanteDeviceDriver driver;

            /// <summary>
            /// Object encapsulating the environment platform services that the device driver integration can use.
            /// </summary>
            private PartitionListOutlineAttribute integrationEnvironment;

            #endregion

            /// <summary>
            /// Initializes a new instance of the <see cref="PriroraTempestDeviceIntegrator"/> class.
            /// </summary>
            /// <param name="deviceDriver"><see cref="PriroraTempestDeviceDriver"/> to be integrated.</param>
            /// <param name="environment">Object encapsulating the environment for the device driver.</param>
            public PriroraTempestDeviceIntegrator(DanteDeviceDriver deviceDriver, PartitionListOutlineAttribute environment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(environment != null, "environment != null");

                driver = deviceDriver;
                integrationEnvironment = environment;
            }

            /// <summary>
            /// Performs the Dante device driver integration tasks that are specific for Template.
            /// Specifically:
            ///  * Sets up the device's channel metering.
            /// </summary>
            /// <returns><b>true</b> if processing was performed, <b>false</b> otherwise.</returns>
            public bool Process()
            {
                // Drivers that have not been browsed get no metering, and false is returned.
                if (!driver.HasBeenBrowsed)
                {
                    return false;
                }

                SetUpChannelMetering();
                return true;
            }

            /// <summary>
            /// Sets up the device's channel metering.
            /// </summary>
            private void SetUpChannelMetering()
            {
                // When the metering server has not started, metering is skipped silently and
                // Process still returns true.
                if (!MeteringServer.Instance.IsStarted)
                {
                    return;
                }

                var danteDeviceId = driver.DanteDeviceId;

                PriroraAssert.Assert(danteDeviceId != null, "danteDeviceId != null");
                if (!MeteringServer.Instance.ConnectClient(new SymbolTableOutlineAttribute(
                    driver,
                    danteDeviceId,
                    driver.DanteChannelRanges)))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Failed to configure channel metering for Dante device \"{0}\".",
                        driver.Name);
                }
            }

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        driver = null;
                        integrationEnvironment = null;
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
