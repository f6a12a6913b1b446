/*
 * Adds device drivers to the environment and refreshes them after later browses. BuildAssistant
 * uses a single-use DeviceDriverIntegration, which integrates the driver, assigns its domain to a
 * grouping, subscribes to its transmitters when needed and connects channel metering.
 * FreeCondition reapplies the browsed properties and connects metering again. Both helpers live
 * inside using blocks, drop their references on disposal and trace through one static source.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// A component to integrate a device driver into a DANTE environment.
    /// </summary>
    /// 
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ServerSettingsToolboxSite
    {
        /// <summary>
        /// Constructs the device driver integrator.
        /// Should only be constructed by MEF, and be a shared instance.
        /// </summary>
        /// <param name="environmentInitializer">The object to use to create the environment.</param>
        /// 
        [ImportingConstructor]
        private ServerSettingsToolboxSite(ProcessTokenToolboxSite environmentInitializer)
        {
            _EnvironmentInitializer = environmentInitializer;
        }

        /// <summary>
        /// Integrates a new device driver into a DANTE environment.
        /// </summary>
        /// <param name="deviceDriver"></param>
        /// <param name="deviceOrigin"></param>
        /// 
        public bool BuildAssistant(DanteDeviceDriver deviceDriver, DeviceOrigin deviceOrigin)
        {
            PriroraAssert.Assert(deviceDriver != null);

            if (null == deviceDriver)
                _Directory.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");

            using (var deviceDriverIntegrator = new DeviceDriverIntegration(deviceDriver, deviceOrigin, _EnvironmentInitializer))
            {
                return deviceDriverIntegrator.Integrate();
            }
        }

        /// <summary>
        /// Updates an already integrated device's details based on a new browse result.
        /// </summary>
        /// <param name="deviceDriver">The device driver to update.</param>
        /// <param name="browsedDeviceProperties">The new Browsed Device Properties.</param>
        /// 
        public bool FreeCondition(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriver != null);
            PriroraAssert.Assert(browsedDeviceProperties != null);

            deviceDriver.GenerateViewAndFindStore(browsedDeviceProperties);

            using (var metering = new DeviceMeteringConfiguration(deviceDriver, _EnvironmentInitializer))
            {
                // Returns false only when the driver has not been browsed, as judged after
                // GenerateViewAndFindStore has run. A stopped metering server or a refused
                // connection still returns true.
                return metering.ConfigureMetering();
            }
        }

        private readonly ProcessTokenToolboxSite _EnvironmentInitializer;

        /// <summary>
        /// Shared with both nested helpers, which trace their errors through it.
        /// </summary>
        private static readonly TraceSource _Directory = 
            new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceDriverIntegrator");


        /// <summary>
        /// Single-use: Dispose nulls the driver and environment references, so Integrate must be
        /// called before disposal.
        /// </summary>
        private sealed class DeviceDriverIntegration : DisposableObject
        {
            public DeviceDriverIntegration(
                DanteDeviceDriver deviceDriver, DeviceOrigin deviceOrigin, ProcessTokenToolboxSite environment)
            {
                PriroraAssert.Assert(deviceDriver != null);
                PriroraAssert.Assert(environment != null);

                if (null == deviceDriver)
                    _Directory.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");

                if (null == environment)
                    _Directory.TraceEvent(TraceEventType.Error, 0, "Integration Environment is Null.");

                _deviceDriver = deviceDriver;
                _deviceOrigin = deviceOrigin;
                _environment = environment;
            }

            public bool Integrate()
            {
                // If the environment rejects the driver, none of the later steps run: no grouping,
                // subscription or metering.
                if (!_deviceDriver.IntegrateIntoEnvironment(_environment.SelectQueue))
                {
                    _Directory.TraceEvent(TraceEventType.Error, 0,
                        "Device driver for {0} failed to integrate into environment.", _deviceDriver.Name);
                    return false;
                }

                AssignToGroup();
                SubscribeToTransmitters();
          
                // The metering result is ignored, so Integrate returns true even for a driver that
                // has not been browsed yet.
                using (var metering =
                    new DeviceMeteringConfiguration(_deviceDriver, _environment))
                {
                    metering.ConfigureMetering();
                }

                return true;
            }

            private void AssignToGroup()
            {
                // The grouping id depends only on the origin, and the builder passes HardDisk. The
                // cast requires NetHost to be a Domain; otherwise an InvalidCastException ends
                // integration.
                var groupingId = GroupingIdsProvider.Instance.GetGroupingId(_deviceOrigin);
                _environment.SelectQueue.Services.Get<NetManager>()
                    .Domains.AssignToGroup(((Domain)_deviceDriver.NetHost).Address, groupingId);
            }

            private void SubscribeToTransmitters()
            {
                // Skipped when the production configurator subscribes globally. Otherwise
                // ConMonClient must already be set by ClearView, or this line throws a
                // NullReferenceException.
                if (_environment.AllocateImage)
                {
                    _environment.ConMonClient.DeviceChannelSubscriber.Subscribe(
                        new SubscriptionRequest(ChannelType.Transmitter, _deviceDriver.Name));
                }
            }

            #region Implementation of DisposableObject
            /// <summary>
            /// Only drops references; nothing owned by the driver or the environment is released.
            /// </summary>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        _deviceDriver = null;
                        _environment = null;
                    }
                }
                finally 
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
            #endregion

            DanteDeviceDriver _deviceDriver;
            readonly DeviceOrigin _deviceOrigin;
            ProcessTokenToolboxSite _environment;
        }

        private sealed class DeviceMeteringConfiguration : DisposableObject
        {
            public DeviceMeteringConfiguration(DanteDeviceDriver deviceDriver, ProcessTokenToolboxSite environment)
            {
                PriroraAssert.Assert(deviceDriver != null);
                PriroraAssert.Assert(environment != null);

                _deviceDriver = deviceDriver;
                _environment = environment;
            }

            public bool ConfigureMetering()
            {
                // Example: a driver whose HasBeenBrowsed is false returns false with no metering
                // attempted, while a browsed one returns true whatever ConnectMeteringClient does.
                if (!_deviceDriver.HasBeenBrowsed)
                    return false;

                ConnectMeteringClient();
                return true;
            }

            private void ConnectMeteringClient()
            {
                // While the metering server is not started, the driver is left without metering
                // and nothing is traced.
                if(!MeteringServer.Instance.IsStarted)
                {
                    return;
                }

                var danteDeviceId = _deviceDriver.DanteDeviceId;
                PriroraAssert.Assert(danteDeviceId != null);

                // The metering client wraps the driver, its device id and its channel ranges. A
                // refusal is only traced and never reaches ConfigureMetering's result.
                var success =
                  MeteringServer.Instance.ConnectClient(
                             new DirectoryInfoActivityQueue(
                                 _deviceDriver, danteDeviceId, _deviceDriver.DanteChannelRanges));

                if (!success)
                {
                    _Directory.TraceEvent(TraceEventType.Error, 0,
                        "Failed to configure channel metering for Dante device \"{0}\".", _deviceDriver.Name);
                }
            }

            #region Implementation of DisposableObject
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        _deviceDriver = null;
                        _environment = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
            #endregion

            DanteDeviceDriver _deviceDriver;
            ProcessTokenToolboxSite _environment;
        }
    }
}
