/*
 * Brings Dante device drivers into the connection environment and sets up their channel metering.
 * SearchDevice runs a short-lived DeviceIntegration: the driver integrates into the view resource,
 * joins the domain group chosen for its origin, has its browsed references removed from ConMon,
 * and then has its metering configured. The browse handling calls AllocateTemplate on a device's
 * first browse; it applies the browsed properties and then configures metering. Both helper
 * objects are disposed right after use, which clears their references.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    internal sealed class ToolbarTypeBuilderType
    {
        private readonly ConnectionCollectionBuilderType environment;

        [ImportingConstructor]
        private ToolbarTypeBuilderType(ConnectionCollectionBuilderType connectionEnvironment)
        {
            environment = connectionEnvironment;
        }

        private static readonly TraceSource tracer = new SeverityTraceSource(
            "TempestDante.IODevice.Construction.DeviceDriverIntegrator",
            warnOnTracingSwitchNotBeingFound: true
            );

#pragma warning disable IDE0009
        /// <summary>
        /// Returns false only when the driver itself fails to integrate. Domain grouping, reference
        /// removal and metering report no result here, so a true return does not mean metering was
        /// connected.
        /// </summary>
        public bool SearchDevice(DanteDeviceDriver deviceDriver, DeviceOrigin origin)
        {
            using(var integration = new DeviceIntegration(deviceDriver, origin, this.environment))
            {
                return integration.Integrate();
            }
        }

        /// <summary>
        /// Browsed properties go on first, since Configure skips drivers that have not been
        /// browsed. The result is false if HasBeenBrowsed is still false afterwards. Otherwise it
        /// is true, even when the network is stopped or the meter client fails to connect.
        /// </summary>
        public bool AllocateTemplate(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedProperties)
        {
            deviceDriver.GenerateServerAndClearCommand(browsedProperties);
            using (var meteringConfiguration = new ChannelMeteringConfiguration(deviceDriver, this.environment))
            {
                return meteringConfiguration.Configure();
            }
        }

        private sealed class DeviceIntegration : EphemeralObject
        {
            private DanteDeviceDriver device;
            private readonly DeviceOrigin origin;
            private ConnectionCollectionBuilderType environment;

            public DeviceIntegration(DanteDeviceDriver deviceDriver, DeviceOrigin deviceOrigin, ConnectionCollectionBuilderType connectionEnvironment)
            {
                device = deviceDriver;
                origin = deviceOrigin;
                environment = connectionEnvironment;
            }

            public bool Integrate()
            {
                // On failure nothing else is set up: no domain group, no ConMon cleanup and no
                // metering.
                if (device.IntegrateIntoEnvironment(environment.ViewResource) == false)
                {
                    tracer.TraceEvent(TraceEventType.Error, 0, "Device driver for {0} failed to integrate into environment.", device.Name);
                    return false;
                }

                AssignToDomainGroup();

                RemoveBrowsedReferences();

                using (var meteringConfiguration = new ChannelMeteringConfiguration(device, environment))
                {
                    meteringConfiguration.Configure();
                }

                return true;
            }

            private void AssignToDomainGroup()
            {
                // The grouping id depends on the origin. For example, ClientAttributeBuilderType
                // passes DeviceOrigin.OfflineBuild, so offline-built drivers are assigned to that
                // origin's group, keyed by the device's network address.
                GroupingID groupingId = environment.OrderLine.GetGroupingId(origin);
                DomainsManager domains = environment.ViewResource.Services.Get<PRIRORA.SolraLor.NetManager>().Domains;
                domains.AssignToGroup(device.NetHost.Address, groupingId);
            }

            private void RemoveBrowsedReferences()
            {
                // Remove references of the browsed device from each ConMon instance
                environment.FreeTemplate.DetachDirectory(device);
                // Do the same if using client-level ConMon
                if (environment.BatchBuildPartition)
                {
                    // The ControlSiteBuilderType over the receive-channel subscriber is disposed
                    // straight after clearing by the device's name. LineEditorBuilderType does a
                    // similar name-based clear on disintegration.
                    using (var _ = new ControlSiteBuilderType(environment.PrintPage.ChannelsSubscriber, ChannelType.Rx))
                    {
                        _.SortAndClearCommand(device.Name);
                    }
                }
            }

            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (disposing)
                    {
                        device = null;
                        environment = null;
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
        private sealed class ChannelMeteringConfiguration : EphemeralObject
        {
            private DanteDeviceDriver device;
            private ConnectionCollectionBuilderType environment;

            public ChannelMeteringConfiguration(DanteDeviceDriver deviceDriver, ConnectionCollectionBuilderType connectionEnvironment)
            {
                device = deviceDriver;
                environment = connectionEnvironment;
            }

            public bool Configure()
            {
                // An unbrowsed driver gets no metering here. It can get metering later through
                // AllocateTemplate, once browse information arrives.
                if (device.HasBeenBrowsed == false)
                {
                    return false;
                }

                ConfigureDeviceChannelMetering();
                return true;
            }

            private void ConfigureDeviceChannelMetering()
            {
                // If the Dante network is not running there's nothing to do here.
                if (!environment.SplitNetwork.IsStarted)
                    return;

                DeviceId danteDeviceId = device.DanteDeviceId;

                // The meter client is built from the driver, its Dante device id and its channel
                // ranges. A failed connection is traced to both sources, but Configure still
                // returns true.
                if (!environment.SplitNetwork.ConnectClient(new XmlFileLoaderBuilderType(device, danteDeviceId, device.DanteChannelRanges)))
                {
                    tracer.TraceEvent(TraceEventType.Error, 0, "ConfigureDeviceChannelMetering({0}): Unable to configure metering.", device);
                    PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to configure channel metering for Dante device \"{0}\".", device.Name);
                }
            }

            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (disposing)
                    {
                        device = null;
                        environment = null;
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
    }
}
