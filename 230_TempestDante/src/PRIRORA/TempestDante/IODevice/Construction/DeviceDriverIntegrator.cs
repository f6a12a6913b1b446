using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Handles integrating newly-built Dante device drivers into the host and its environment.
    /// </summary>
    /// <remarks>
    /// <para>In particular this class is used by <see cref="OfflineDeviceDriversBuilder"/> and <see cref="GlobalDanteDeviceDriversUpdater"/>.</para>
    /// </remarks>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DeviceDriverIntegrator
    {
        /// <summary>
        /// The environment the device drivers are integrated into.
        /// </summary>
        private readonly IntegrationEnvironment m_integrationEnvironment;

        /// <summary>
        /// The <see cref="TraceSource"/> for this class
        /// </summary>
        private static readonly TraceSource Log = new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceDriverIntegrator");

        /// <summary>
        /// Constructor
        /// </summary>
        [ImportingConstructor]
        private DeviceDriverIntegrator(IntegrationEnvironment integrationEnvironment)
        {
            m_integrationEnvironment = integrationEnvironment;
        }

        /// <summary>
        /// Integrates <paramref name="deviceDriver"/> with the system; should be called after a new device driver has been built.
        /// </summary>
        public bool IntegrateDeviceDriver(DanteDeviceDriver deviceDriver, DeviceOrigin deviceOrigin)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            // The assert does not stop execution in every build; a null driver is logged and still
            // passed on to the scope owner, whose methods dereference it.
            if (deviceDriver == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0,"Device Driver is Null.");
            }

            // The scope owner only holds references for the duration of one integration and drops
            // them on dispose.
            using (var scopeItDeviceDriverIntoEnvironment = new DeviceDriverScopeOwner(deviceDriver, deviceOrigin, m_integrationEnvironment))
            {
                return scopeItDeviceDriverIntoEnvironment.Integrate();
            }
        }

        /// <summary>
        /// Applies <paramref name="browsedDeviceProperties"/> to <paramref name="deviceDriver"/> the first time the device is browsed, then starts
        /// metering it if it has been browsed.
        /// </summary>
        public bool HandleFirstBrowseOfDevice(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            // update device driver to reflect the browsed device
            deviceDriver.SetBrowsedProperties(browsedDeviceProperties);

            // Browsed properties must be set before this, because metering starts only when the
            // driver reports it has been browsed.
            using (var scopeApplyingBrowsedDeviceToDeviceDriver = new BrowsedDeviceDriverIntegrator(deviceDriver, m_integrationEnvironment))
            {
                // start metering the device driver if it has been browsed
                return scopeApplyingBrowsedDeviceToDeviceDriver.StartMeteringIfBrowsed();
            }
        }

        #region - BrowsedDeviceDriverIntegrator Class -

        /// <summary>
        /// A utility class that starts metering a browsed <see cref="DanteDeviceDriver"/>.
        /// </summary>
        private sealed class BrowsedDeviceDriverIntegrator : DisposableObject
        {
            /// <summary>
            /// <see cref="DanteDeviceDriver"/> being integrated.
            /// </summary>
            private DanteDeviceDriver m_deviceDriver;

            /// <summary>
            /// The environment the device driver is integrated into.
            /// </summary>
            private IntegrationEnvironment m_integrationEnvironment;

            /// <summary>
            /// Constructor
            /// </summary>
            public BrowsedDeviceDriverIntegrator(DanteDeviceDriver deviceDriver, IntegrationEnvironment integrationEnvironment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(integrationEnvironment != null, "environment != null");

                m_deviceDriver = deviceDriver;
                m_integrationEnvironment = integrationEnvironment;
            }

            /// <summary>
            /// Starts metering the device driver if it has been browsed.
            /// </summary>
            public bool StartMeteringIfBrowsed()
            {
                // the driver must have been browsed, else don't bother
                if (!m_deviceDriver.HasBeenBrowsed)
                {
                    // A driver from settings that has not been browsed yet is not metered here;
                    // metering starts later through the first-browse path.
                    return false;
                }
                StartMetering();
                return true;
            }

            /// <summary>
            /// Connects a metering client for the device driver
            /// </summary>
            private void StartMetering()
            {
                // only meter if the metering server is running
                if (!MeteringServer.Instance.IsStarted)
                {
                    // If the metering server is not started, metering is skipped silently and is
                    // not retried by this class.
                    return;
                }
                // get the device id from the device driver
                var danteDeviceId = m_deviceDriver.DanteDeviceId;
                // The Dante device id comes from browsed properties, so it is expected to be set
                // once HasBeenBrowsed is true.
                PriroraAssert.Assert(danteDeviceId != null, "danteDeviceId != null");
                // connect the client to the metering server
                if (!MeteringServer.Instance.ConnectClient(new DanteMeteringClient(m_deviceDriver, danteDeviceId, m_deviceDriver.DanteChannelRanges)))
                {
                    // A failed metering connection is only logged; integration or first-browse
                    // handling still reports success.
                    Log.TraceEvent(TraceEventType.Error, 0, "Failed to configure channel metering for Dante device \"{0}\".", m_deviceDriver.Name );
                }
            }

            /// <summary>
            /// Dispose pattern
            /// </summary>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        // Dropping the references prevents this short-lived helper from keeping
                        // the driver or environment alive.
                        m_deviceDriver = null;
                        m_integrationEnvironment = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }

        #endregion

        #region - DeviceDriverScopeOwner Class -

        /// <summary>
        /// A utility class that integrates a <see cref="DanteDeviceDriver"/> into the environment.
        /// </summary>
        private sealed class DeviceDriverScopeOwner : DisposableObject
        {
            /// <summary>
            /// <see cref="DanteDeviceDriver"/> being integrated.
            /// </summary>
            private DanteDeviceDriver m_deviceDriver;

            /// <summary>
            /// Where the device driver was loaded from.
            /// </summary>
            private readonly DeviceOrigin m_deviceOrigin;

            /// <summary>
            /// The environment the device driver is integrated into.
            /// </summary>
            private IntegrationEnvironment m_integrationEnvironment;

            /// <summary>
            /// Constructor
            /// </summary>
            public DeviceDriverScopeOwner(DanteDeviceDriver deviceDriver, DeviceOrigin deviceOrigin, IntegrationEnvironment integrationEnvironment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(integrationEnvironment != null, "environment != null");
                // Null arguments are only logged, not rejected; Integrate would then throw on the
                // first dereference.
                if (deviceDriver == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
                }
                if (integrationEnvironment == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Integration Environment is Null.");
                }

                m_deviceDriver = deviceDriver;
                m_deviceOrigin = deviceOrigin;
                m_integrationEnvironment = integrationEnvironment;
            }

            /// <summary>
            /// Perform the operation
            /// </summary>
            public bool Integrate()
            {
                // add device driver to the device environment
                if (!m_deviceDriver.IntegrateIntoEnvironment(m_integrationEnvironment.DeviceEnvironment))
                {
                    // Failure here returns before network grouping, initialization or metering, so
                    // none of those steps run for a driver that is not in the environment.
                    Log.TraceEvent(TraceEventType.Error, 0, "Device driver for {0} failed to integrate into environment.",m_deviceDriver.Name);
                    return false;
                }

                // Order matters: the driver is grouped and initialized only after it is in the
                // device environment, and metering is attempted last.
                AssignToNetworkGroup();
                InitializeDeviceDriver();
                // get device ready to be metered
                using (var scopeBrowsedDeviceDriverIntegrator = new BrowsedDeviceDriverIntegrator(m_deviceDriver, m_integrationEnvironment))
                {
                    // The metering result is ignored, so a driver that has not been browsed still
                    // integrates successfully.
                    scopeBrowsedDeviceDriverIntegrator.StartMeteringIfBrowsed();
                }
                return true;
            }

            /// <summary>
            /// Takes care of getting the driver into the right network group
            /// </summary>
            private void AssignToNetworkGroup()
            {
                // assign the device driver's host to the network group for its origin
                var groupingId = GroupingIdsProvider.Instance.GetGroupingId(m_deviceOrigin);
                var netManager = m_integrationEnvironment.DeviceEnvironment.Services.Get<NetManager>();
                // The grouping id depends only on the origin, so all drivers of the same origin
                // share a network group.
                netManager.Domains.AssignToGroup(m_deviceDriver.NetHost.Address, groupingId);
            }

            /// <summary>
            /// Initializes the device driver and, on first integration, subscribes to its channel
            /// </summary>
            private void InitializeDeviceDriver()
            {
                // initialize the device driver
                m_integrationEnvironment.DeviceDriverInitializer.Initialize(m_deviceDriver);
                // on first integration subscribe to the device's channel
                if (m_integrationEnvironment.IsFirstIntegration)
                {
                    // The status channel subscription is made only on the environment's first
                    // integration; later integrations skip it.
                    using (var channelSubscription = new ChannelSubscription(
                        m_integrationEnvironment.ConMonClient.ChannelsSubscriber, ChannelType.Status))
                    {
                        channelSubscription.SubscribeDevice(m_deviceDriver.Name);
                    }
                }
            }

            /// <summary>
            /// Dispose pattern
            /// </summary>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        m_deviceDriver = null;
                        m_integrationEnvironment = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }

        #endregion
    }

} // End namespace
