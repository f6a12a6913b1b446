/*
 * Takes a newly built device driver through integration. It joins the driver to the shared IO
 * device environment, assigns the driver's network host address to the grouping chosen for its
 * origin, and subscribes to its monitor channel when the environment's SearchProject flag is set.
 * It then connects metering. Each step runs inside a short-lived disposable helper built from the
 * driver and the single shared environment injected by MEF, and the helper drops its references
 * when disposed. ConnectToolbox runs the full sequence, while SortStore applies browsed properties
 * and then only attempts metering, which needs a browsed driver and a started metering server.
 */
using System;
using System.Diagnostics;

using System.ComponentModel.Composition;

using SolteRen;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Integrates a <see cref="DanteDeviceDriver" /> with the current IO device environment,
    ///     including network grouping, monitoring subscriptions and metering.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AspectDesignerDirectoryManager
    {
        /// <summary>
        /// MEF calls this private constructor when it creates the one shared instance, supplying
        /// the shared environment that every helper below receives.
        /// </summary>
        [ImportingConstructor]
        private AspectDesignerDirectoryManager(DockingPaneSettingsDirectoryManager context)
        {
            environment = context;
        }

        /// <summary>
        /// Static, so the public methods and both nested helpers write to the same trace source.
        /// </summary>
        private static readonly TraceSource _traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.Construction.DeviceDriverIntegrator");

        /// <summary>
        ///     Integrates the device driver with the IO device environment, assigns it to the
        ///     network group for its origin, subscribes to its monitoring channel and connects its metering.
        /// </summary>
        /// <param name="deviceDriver"> The device driver to integrate with the given environment.</param>
        /// <param name="deviceOrigin">The device origin; how this device driver was constructed.</param>
        /// <returns> True if the driver integrated successfully, false if there were any failures in the integration process. </returns>
        public bool ConnectToolbox(
            DanteDeviceDriver deviceDriver,
            DeviceOrigin deviceOrigin)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            // The error trace puts a null driver in the log as well as failing the assertion.
            if (deviceDriver == null)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
            }

            // The helper is disposed as soon as the result is known, so it holds the driver and
            // environment only for the length of this call.
            using (AssistantDictionaryDirectoryManager integration =
                new AssistantDictionaryDirectoryManager(deviceDriver, deviceOrigin, environment))
            {
                return integration.ResolveLineAndReplaceDomain();
            }
        }

        /// <summary>
        ///     Applies the browsed device properties to the device driver and connects its metering.
        /// </summary>
        /// <param name="deviceDriver"> The device driver to integrate with the given environment. </param>
        /// <param name="browsedDeviceProperties"> Wrapper around a SolteRen browsed device object. </param>
        /// <returns>
        ///     <para>A value of <see langword="true" /> if the driver has been browsed; otherwise, <see langword="false" />.</para>
        /// </returns>
        public bool SortStore(
            DanteDeviceDriver deviceDriver,
            BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            // Browsed properties are applied first, and metering is then attempted only if the
            // driver reports that it has been browsed.
            deviceDriver.PrintConditionAndReplaceDomain(browsedDeviceProperties);

            using (CommandQueueDirectoryManager integration =
                new CommandQueueDirectoryManager(deviceDriver, environment))
            {
                // Returns false without connecting metering when the driver has not been browsed;
                // a refused metering connection is only traced, and true is still returned.
                return integration.LoadRegistryAndReplaceDomain();
            }
        }

        /// <summary>
        /// Carries out the full integration sequence for one driver, in a fixed order.
        /// </summary>
        private sealed class AssistantDictionaryDirectoryManager
            : DisposableObject
        {
            private DanteDeviceDriver deviceDriver;
            private readonly DeviceOrigin deviceOrigin;
            private DockingPaneSettingsDirectoryManager environment;

            public AssistantDictionaryDirectoryManager(
                DanteDeviceDriver deviceDriver,
                DeviceOrigin deviceOrigin,
                DockingPaneSettingsDirectoryManager environment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(environment != null, "environment != null");

                if (deviceDriver == null)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
                }

                if (environment == null)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, "Integration Environment is Null.");
                }

                this.deviceDriver = deviceDriver;
                this.deviceOrigin = deviceOrigin;
                this.environment = environment;
            }

            public bool ResolveLineAndReplaceDomain()
            {
                // Environment integration is the one step whose failure stops the sequence:
                // grouping, subscription and metering are skipped and false is returned.
                if (!deviceDriver.IntegrateIntoEnvironment(environment.ViewPlugin))
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, "Device driver for {0} failed to integrate into environment.", deviceDriver.Name);
                    return false;
                }

                // Grouping and monitor subscription run only after environment integration
                // succeeds, and metering runs last.
                ShowWindowAndReplaceDomain();
                DisableFunctionAndReplaceDomain();

                using (CommandQueueDirectoryManager integration = 
                    new CommandQueueDirectoryManager(deviceDriver, environment))
                {
                    // The metering result is not used, so integration counts as successful whether
                    // or not the driver had been browsed or metering was connected.
                    integration.LoadRegistryAndReplaceDomain();
                }

                return true;
            }

            private void ShowWindowAndReplaceDomain()
            {
                // The grouping is looked up from the origin alone, and the driver's network host
                // address is then assigned to it in the NetManager domains taken from the
                // environment's services.
                GroupingID groupingId = GroupingIdsProvider.Instance
                    .GetGroupingId(deviceOrigin);
                environment.ViewPlugin.Services.Get<NetManager>().Domains
                    .AssignToGroup(deviceDriver.NetHost.Address, groupingId);
            }

            private void DisableFunctionAndReplaceDomain()
            {
                // The monitor-channel subscription is keyed by driver name and is made only while
                // SearchProject is true, a value the environment derives from its client consumer.
                if (environment.SearchProject)
                {
                    environment.ConMonClient.DeviceChannelSubscriber.Subscribe(
                        new SubscriptionRequest(ChannelType.Monitor, deviceDriver.Name));
                }

            }

            /// <summary>
            /// Clears the references on managed disposal; the finally block makes sure the base
            /// disposal still runs.
            /// </summary>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        deviceDriver = null;
                        environment = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }

        /// <summary>
        /// Connects metering for a driver; used at the end of full integration and on its own after
        /// browsing.
        /// </summary>
        private sealed class CommandQueueDirectoryManager
            : DisposableObject
        {
            private DanteDeviceDriver deviceDriver;
            private DockingPaneSettingsDirectoryManager environment;

            public CommandQueueDirectoryManager(
                DanteDeviceDriver deviceDriver,
                DockingPaneSettingsDirectoryManager environment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(environment != null, "environment != null");

                this.deviceDriver = deviceDriver;
                this.environment = environment;
            }

            public bool LoadRegistryAndReplaceDomain()
            {
                // Drivers that have not been browsed are skipped and report false; true only means
                // the metering attempt was made.
                if (!deviceDriver.HasBeenBrowsed)
                    return false;

                RemoveDeploymentAndReplaceDomain();
                return true;
            }

            /// <summary>
            ///     Connects a metering client for the device's Dante channels
            ///     when the metering server is running.
            /// </summary>
            private void RemoveDeploymentAndReplaceDomain()
            {
                // When the metering server is not started, metering is skipped with no trace and
                // the caller still gets true.
                if (!MeteringServer.Instance.IsStarted)
                    return;

                DeviceId danteDeviceId = deviceDriver.DanteDeviceId;

                PriroraAssert.Assert(danteDeviceId != null, "danteDeviceId != null");

                // The client handed to the server carries the driver, its device id and its
                // channel ranges; a refused connection is traced as an error and not reported to
                // callers.
                if (!MeteringServer.Instance.ConnectClient(
                    new LineManagerDirectoryManager(
                        deviceDriver,
                        danteDeviceId,
                        deviceDriver.DanteChannelRanges)))
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Failed to configure channel metering for Dante device \"{0}\".",
                        deviceDriver.Name);
                }
            }

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        deviceDriver = null;
                        environment = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }

        private readonly DockingPaneSettingsDirectoryManager environment;
    }
}
