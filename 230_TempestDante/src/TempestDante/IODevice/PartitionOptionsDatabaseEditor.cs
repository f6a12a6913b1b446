/*
 * Joins drivers to the runtime environment held by the shared EditorSetDatabaseEditor. EnableQueue
 * fully integrates a newly built driver: a DeviceIntegrationSite integrates it into the
 * environment, assigns its network address to the grouping for its origin, adds it to the
 * registry, optionally subscribes to its Status channel, and then runs the browsed-device step.
 * InsertXmlFile is for a driver first seen by browsing after creation: it applies the browsed
 * properties and runs only the browsed-device step, which sets up channel metering when the
 * metering server has started. Each site is created and disposed within a single using block.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.Config;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Manages Dante integrated devices i.e. instances of driver interfaces implemented by configured device driver implementations.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class PartitionOptionsDatabaseEditor
    {
        private static readonly TraceSource Log = new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceDriverIntegrator");
        private readonly EditorSetDatabaseEditor environment;

        [ImportingConstructor]
        private PartitionOptionsDatabaseEditor(EditorSetDatabaseEditor environment)
        {
            this.environment = environment;
        }

        /// <summary>
        /// Returns false only when the driver fails to integrate into the environment; the
        /// grouping, registration and metering steps that follow do not change the result.
        /// </summary>
        public bool EnableQueue(DanteDeviceDriver deviceDriver, DeviceOrigin deviceOrigin)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            if (deviceDriver == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
            }
            // The site holds the driver, origin and environment only for this call, and disposing
            // it clears those references.
            using (var integrationSite = new DeviceIntegrationSite(deviceDriver, deviceOrigin, environment))
            {
                return integrationSite.Integrate();
            }
        }

        /// <summary>
        /// Returns false when the driver still reports that it has not been browsed after the
        /// properties are applied. A metering connection failure is only logged and still returns
        /// true.
        /// </summary>
        public bool InsertXmlFile(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            deviceDriver.ConnectActivatorAndExtractControl(browsedDeviceProperties);

            using (var integrationSite = new BrowsedDeviceIntegrationSite(deviceDriver, environment))
            {
                return integrationSite.IntegrateBrowsedDevice();
            }
        }

        private sealed class DeviceIntegrationSite : DisposableObject
        {
            private DanteDeviceDriver deviceDriver;
            private readonly DeviceOrigin deviceOrigin;
            private EditorSetDatabaseEditor environment;

            public DeviceIntegrationSite(DanteDeviceDriver deviceDriver, DeviceOrigin deviceOrigin, EditorSetDatabaseEditor environment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(environment != null, "environment != null");

                if (deviceDriver == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
                }
                if (environment == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Integration Environment is Null.");
                }
                this.deviceDriver = deviceDriver;
                this.deviceOrigin = deviceOrigin;
                this.environment = environment;
            }

            public bool Integrate()
            {
                // Failing here returns before any grouping, registry, subscription or metering
                // step has run.
                if (!deviceDriver.IntegrateIntoEnvironment(environment.SortXmlFile))
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Device driver for {0} failed to integrate into environment.", deviceDriver.Name);
                    return false;
                }

                // Grouping runs before registration, and both run before the metering step below.
                AssignToGroup();
                RegisterDevice();

                using (var integrationSite = new BrowsedDeviceIntegrationSite(deviceDriver, environment))
                {
                    // The browsed step's result is ignored, so a driver that has not been browsed
                    // still counts as integrated.
                    integrationSite.IntegrateBrowsedDevice();
                }

                return true;
            }

            private void AssignToGroup()
            {
                // The grouping id is chosen by origin alone. The NetManager is fetched from the
                // environment services on each call and keyed by the driver's NetHost address.
                GroupingID groupingId = GroupingIdsProvider.Instance.GetGroupingId(deviceOrigin);
                environment.SortXmlFile.Services.Get<PRIRORA.SolraLor.NetManager>().Domains.AssignToGroup(deviceDriver.NetHost.Address, groupingId);
            }

            private void RegisterDevice()
            {
                environment.ToggleCommand.AddEmulator(deviceDriver);

                // True when the status monitor's SaveTreeNode is false. The subscription uses
                // environment.ConMonClient, which holds whatever client was last handed to the
                // environment.
                if (environment.RemovePartition)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "Configuring {0} subscription for {1}.", ChannelType.Status, deviceDriver.Name);
                    environment.ConMonClient.ChannelsSubscriber.Subscribe(new SubscriptionRequest(ChannelType.Status, deviceDriver.Name));
                }
            }

            /// <summary>
            /// References are cleared only on an explicit dispose, and the base dispose sits in
            /// finally so it runs even if clearing throws.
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

        private sealed class BrowsedDeviceIntegrationSite : DisposableObject
        {
            private DanteDeviceDriver deviceDriver;
            private EditorSetDatabaseEditor environment;

            public BrowsedDeviceIntegrationSite(DanteDeviceDriver deviceDriver, EditorSetDatabaseEditor environment)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(environment != null, "environment != null");
                this.deviceDriver = deviceDriver;
                this.environment = environment;
            }

            /// <summary>
            /// Returns false for an unbrowsed driver and skips metering; otherwise returns true
            /// whether or not the metering connection succeeded.
            /// </summary>
            public bool IntegrateBrowsedDevice()
            {
                // Nothing to do if the device has not been browsed.
                if (!deviceDriver.HasBeenBrowsed)
                {
                    return false;
                }

                ConfigureMetering();
                return true;
            }

            private void ConfigureMetering()
            {
                // Bail out early if metering's not started. It might be fine to register this anyway for metering's startup, but it shouldn't harm to avoid registering here.
                if (!MeteringServer.Instance.IsStarted)
                {
                    return;
                }

                var danteDeviceId = deviceDriver.DanteDeviceId;
                PriroraAssert.Assert(danteDeviceId != null, "danteDeviceId != null");

                // The device id and channel ranges go into a new metering client object for this
                // driver. Rejection by the server is only logged.
                if (!MeteringServer.Instance.ConnectClient(new ActivityDesignerDatabaseEditor(deviceDriver, danteDeviceId, deviceDriver.DanteChannelRanges)))
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Failed to configure channel metering for Dante device \"{0}\".", deviceDriver.Name);
                }
            }

            /// <summary>
            /// Same clearing pattern as DeviceIntegrationSite.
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
    }
}
