using SolteRen;
using SolteRen.ConMon;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Transforms a device driver to a configuration ready for Dante integration on the Dante network.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ResourceContextActivityService
    {
        static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceDriverIntegrator");

        readonly DiskProviderActivityService environment;

        [ImportingConstructor]
        ResourceContextActivityService(DiskProviderActivityService integrationEnvironment)
        {
            environment = integrationEnvironment;
        }

        #region DeviceDriverIntegrator
        /// <summary>
        /// Configures the specified client device driver to Dante networks using the discovery behavior and host device settings of supplied factory driver.
        /// </summary>
        /// <param name="targetDevice">
        /// The device driver to integrated at the discovery DeviceOrigin.
        /// </param>
        /// <param name="origin">
        /// The integration DeviceOrigin.
        /// </param>
        /// <returns>
        /// Returns true if the driver was successfully integrated into the Dante environment.
        /// </returns>
        public bool LoadActivity(DanteDeviceDriver targetDevice, DeviceOrigin origin)
        {
            // A null driver is only traced here and is still handed to DriverIntegration, whose
            // Integrate call dereferences it.
            if (targetDevice == null)
            {
                ResourceContextActivityService.trace.TraceEvent(TraceEventType.Error, 0,
                    "Device Driver is Null.");
            }
            using (DriverIntegration service = new DriverIntegration(targetDevice, origin, this.environment))
            {
                return service.Integrate();
            }
        }

        /// <summary>
        /// Configures the specified client device driver to Dante networks using the browsed properties specified.
        /// </summary>
        /// <param name="targetDevice">
        /// The device driver to process the browsed properties.
        /// </param>
        /// <param name="browsedProperties">
        /// The browsed properties.
        /// </param>
        /// <returns>
        /// Returns true if the driver processed the browsed properties.
        /// </returns>
        public bool IncreaseAction(DanteDeviceDriver targetDevice, BrowsedDeviceProperties browsedProperties)
        {
            // The browsed properties are applied to the driver first, so that Configure sees
            // HasBeenBrowsed for this driver.
            targetDevice.ChangeContextAndClonePane(browsedProperties);
            using (MeteringConfiguration service = new MeteringConfiguration(targetDevice, this.environment))
            {
                // Returns false when the driver has still not been browsed; in that case no
                // metering is set up.
                return service.Configure();
            }
        }
        #endregion DeviceDriverIntegrator

        /// <summary>
        /// Holds one driver and its environment for a single integration pass. Dispose drops both
        /// references, so one instance serves only one Integrate call.
        /// </summary>
        sealed class DriverIntegration : DisposableObject
        {
            public DriverIntegration(DanteDeviceDriver targetDevice, DeviceOrigin integrationOrigin, DiskProviderActivityService integrationEnvironment)
            {
                // Null arguments are only traced, not rejected.
                if (targetDevice == null)
                {
                    ResourceContextActivityService.trace.TraceEvent(TraceEventType.Error, 0,
                        "Device Driver is Null.");
                }
                if (integrationEnvironment == null)
                {
                    ResourceContextActivityService.trace.TraceEvent(TraceEventType.Error, 0,
                        "Integration Environment is Null.");
                }
                driver = targetDevice;
                origin = integrationOrigin;
                environment = integrationEnvironment;
            }

            public bool Integrate()
            {
                // Environment integration must succeed before grouping, channel resolution and
                // metering, because each of those uses the driver's network host or state. On
                // failure none of them run.
                if (!driver.IntegrateIntoEnvironment(environment.AttachOutline))
                {
                    ResourceContextActivityService.trace.TraceEvent(TraceEventType.Error, 0,
                        "Device driver for {0} failed to integrate into environment.",
                        driver.Name);

                    return false;
                }
                // The order is fixed: group assignment, then channel resolution, then metering.
                AssignToGroup();
                ResolveChannels();
                using (MeteringConfiguration service = new MeteringConfiguration(driver, environment))
                {
                    // The result is ignored here; an unbrowsed driver simply gets no metering yet,
                    // and the return value still reports success.
                    service.Configure();
                }

                return true;
            }

            private void AssignToGroup()
            {
                SolraLor.Groups.GroupingID groupId = environment.FormatToolbox.GetGroupingId(origin);
                // The cast assumes the driver's NetHost is an SolraLor.Domains.Domain; any other host
                // type throws InvalidCastException.
                environment.AttachOutline.Services.Get<SolraLor.NetManager>().Domains.AssignToGroup(((SolraLor.Domains.Domain)driver.NetHost).Address, groupId);
            }

            private void ResolveChannels()
            {
                environment.ListActivity.ResolveDatabase(driver);

                // Transmit channels are handled by the subscriber only when DisposeProject is set.
                if (environment.DisposeProject)
                {
                    using (SymbolHelperActivityService service = new SymbolHelperActivityService(environment.RegisterNetwork.ChannelsSubscriber, ChannelType.Transmit))
                    {
                        service.FreeDomainAndClonePane(driver.Name);
                    }
                }
            }

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        driver = null;
                        environment = null;
                    }
                }

                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }

            DanteDeviceDriver driver;
            readonly DeviceOrigin origin;
            DiskProviderActivityService environment;
        }

        sealed class MeteringConfiguration : DisposableObject
        {
            public MeteringConfiguration(
                DanteDeviceDriver targetDevice,
                DiskProviderActivityService integrationEnvironment)
            {
                driver = targetDevice;
                environment = integrationEnvironment;
            }

            /// <summary>
            /// Configures channel metering for a browsed device driver.
            /// </summary>
            /// <returns>
            /// Returns false if the device driver has not been browsed.
            /// </returns>
            public bool Configure()
            {
                // Metering depends on browsed device data, so unbrowsed drivers are skipped and
                // reported as false.
                if (!driver.HasBeenBrowsed)
                {
                    return false;
                }
                ConnectMeteringClient();
                return true;
            }

            private void ConnectMeteringClient()
            {
                // If the metering add-in has not started, the call returns quietly without
                // logging, and the caller still gets true.
                if (!environment.BuildAddin.IsStarted)
                {
                    return;
                }

                DeviceId deviceId = driver.DanteDeviceId;
                // A failed client connection is only traced; Configure still returns true.
                if (!environment.BuildAddin.ConnectClient(new ResourceSiteActivityService(driver, deviceId, driver.DanteChannelRanges)))
                {
                    ResourceContextActivityService.trace.TraceEvent(TraceEventType.Error, 0,
                        "Failed to configure channel metering for Dante device \"{0}\".", driver.Name);
                }
            }

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        driver = null;
                        environment = null;
                    }
                }

                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }

            DanteDeviceDriver driver;
            DiskProviderActivityService environment;
        }
    }
}
