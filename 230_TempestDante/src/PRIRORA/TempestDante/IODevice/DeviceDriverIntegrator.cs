/*
 * Integrates Dante device drivers into the environment held by one shared exported instance.
 * IntegrateDeviceDriver runs an IntegrationHelper, which first integrates the driver into the
 * environment's project. If that succeeds, the helper assigns the driver's host to a group chosen
 * by origin, optionally subscribes to its status channel and then tries to set up metering.
 * Metering runs through MeteringHelper, which does nothing until the driver has been browsed;
 * HandleFirstBrowseOfDevice applies the browsed properties and then runs it again. Both helpers
 * live only inside a using block and drop their references when disposed.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Integrates a Dante device driver into a device IO environment.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceDriverIntegrator
    {
        /// <summary>
        /// Supplied once by the importing constructor and handed to every helper this instance
        /// creates.
        /// </summary>
        private readonly ResourceListViewOptions m_environment;

        [ImportingConstructor]
        private DeviceDriverIntegrator(ResourceListViewOptions environment)
        {
            m_environment = environment;
        }

        private static readonly TraceSource ms_traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.Construction.DeviceDriverIntegrator");

        /// <summary>
        ///     Integrates a device driver and associated components into a device IO environment.
        /// </summary>
        /// <param name="deviceDriver">
        ///     The driver.
        /// </param>
        /// <param name="deviceOrigin">
        ///     The device origin.
        /// </param>
        /// <returns>
        ///     True if successful; false if not.
        /// </returns>
        public bool IntegrateDeviceDriver(DanteDeviceDriver deviceDriver, DeviceOrigin deviceOrigin)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            if (deviceDriver == null)
            {
                ms_traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
            }

            // The using block disposes the helper whether Integrate returns or throws, which
            // clears its references to the driver and the environment.
            using (
                var helper = new IntegrationHelper(deviceDriver, deviceOrigin, m_environment))
            {
                return helper.Integrate();
            }
        }

        /// <summary>
        ///     Updates the device driver repository to contain audio channels described by device info.
        /// </summary>
        /// <param name="deviceDriver">
        ///     The driver.
        /// </param>
        /// <param name="browsedDeviceProperties">
        ///     The browsed properties.
        /// </param>
        /// <returns>
        ///     True if updated; false otherwise.
        /// </returns>
        public bool HandleFirstBrowseOfDevice(
            DanteDeviceDriver deviceDriver,
            BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            // The browsed properties are applied before the metering update, so the update runs
            // against a driver that already holds them. The update still returns false if
            // HasBeenBrowsed is false.
            deviceDriver.ApplyBrowsedPropertiesEarly(browsedDeviceProperties);

            using (var helper = new MeteringHelper(deviceDriver, m_environment))
            {
                // True means the driver was browsed and ConfigureMetering ran. It stays true even
                // when the metering server is not started or the client connection fails.
                return helper.Update();
            }
        }

        private sealed class IntegrationHelper : DisposableObject
        {
            /// <summary>
            /// Not readonly, so that Dispose can clear it; the origin field is never cleared.
            /// </summary>
            private DanteDeviceDriver m_deviceDriver;
            private readonly DeviceOrigin m_deviceOrigin;
            private ResourceListViewOptions m_environment;

            public IntegrationHelper(
                DanteDeviceDriver deviceDriver,
                DeviceOrigin deviceOrigin,
                ResourceListViewOptions environment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(environment != null, "environment != null");

                if (deviceDriver == null)
                {
                    ms_traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
                }

                if (environment == null)
                {
                    ms_traceSource.TraceEvent(TraceEventType.Error, 0, "Integration Environment is Null.");
                }

                m_deviceDriver = deviceDriver;
                m_deviceOrigin = deviceOrigin;
                m_environment = environment;
            }

            public bool Integrate()
            {
                // Project integration comes first. If it fails, false is returned and no grouping,
                // subscription or metering is attempted.
                if (!m_deviceDriver.IntegrateIntoEnvironment(m_environment.IncreaseProject))
                {
                    ms_traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Device driver for {0} failed to integrate into environment.",
                        m_deviceDriver.Name);
                    return false;
                }

                // These steps run only after a successful integration, in this order, before
                // metering.
                AssignToGroup();
                SubscribeToReceivingChannels();

                // The metering result is ignored here; an unbrowsed driver still counts as
                // integrated, and HandleFirstBrowseOfDevice configures metering later once browsing data
                // arrives.
                using (var helper = new MeteringHelper(m_deviceDriver, m_environment))
                {
                    helper.Update();
                }
                return true;
            }

            private void AssignToGroup()
            {
                // The grouping ID is looked up from the origin passed to IntegrateDeviceDriver.
                // The driver's host address is then assigned to that group through the project's
                // NetManager domains.
                GroupingID groupingID =
                    GroupingIdsProvider.Instance.GetGroupingId(m_deviceOrigin);

                m_environment.IncreaseProject
                    .Services.Get<NetManager>()
                    .Domains.AssignToGroup(m_deviceDriver.NetHost.Address, groupingID);
            }

            private void SubscribeToReceivingChannels()
            {
                // A status-channel subscription keyed by the driver's name is made only when
                // CopyCondition is set; otherwise this step does nothing.
                if (m_environment.CopyCondition)
                {
                    m_environment.ConMonClient.DeviceChannelSubscriber.Subscribe(
                        new SolteRen.ConMon.SubscriptionRequest(
                            SolteRen.ConMon.ChannelType.Status,
                            m_deviceDriver.Name));
                }
            }

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    // Only the managed references are released. base.Dispose sits in finally so
                    // that it runs even if clearing throws.
                    if (canDisposeManagedResources)
                    {
                        m_deviceDriver = null;
                        m_environment = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }

        private sealed class MeteringHelper : DisposableObject
        {
            private DanteDeviceDriver m_deviceDriver;
            private ResourceListViewOptions m_environment;

            public MeteringHelper(DanteDeviceDriver deviceDriver, ResourceListViewOptions environment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(environment != null, "environment != null");

                m_deviceDriver = deviceDriver;
                m_environment = environment;
            }

            public bool Update()
            {
                // An unbrowsed driver returns false without touching metering, which is the case
                // that HandleFirstBrowseOfDevice later retries.
                if (!m_deviceDriver.HasBeenBrowsed)
                    return false;

                ConfigureMetering();
                return true;
            }

            private void ConfigureMetering()
            {
                // If the metering server has not started, this step is skipped without tracing,
                // and Update still reports true.
                if (!PRIRORA.TempestDante.Metering.MeteringServer.Instance.IsStarted)
                    return;

                SolteRen.DeviceId danteDeviceId = m_deviceDriver.DanteDeviceId;
                PriroraAssert.Assert((object) danteDeviceId != null, "danteDeviceId != null");

                // The client wraps the driver, its Dante device ID and its channel ranges. A false
                // result from ConnectClient is only traced as an error and is not passed back to
                // Update.
                if (
                    !PRIRORA.TempestDante.Metering.MeteringServer.Instance.ConnectClient(
                        new DirectoryInfoActivityQueue(m_deviceDriver, danteDeviceId, m_deviceDriver.DanteChannelRanges)))
                {
                    ms_traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Failed to configure channel metering for Dante device \"{0}\".",
                        m_deviceDriver.Name);
                }
            }

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        m_deviceDriver = null;
                        m_environment = null;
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
