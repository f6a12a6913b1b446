using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// MEF Composable part that handles the integration and activation of the Dante device drivers into the NetManager and Metering systems.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PageEventArgsSymbolSite
    {
        /// <summary>
        /// The device mapping manager.
        /// </summary>
        private readonly FunctionAttributeSymbolSite mappingManager;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager"> The device mapping manager. </param>
        [ImportingConstructor]
        private PageEventArgsSymbolSite(FunctionAttributeSymbolSite manager)
        {
            mappingManager = manager;
        }

        /// <summary> The trace source. </summary>
        private static readonly TraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceDriverIntegrator");

        /// <summary>
        /// Integrates a device driver instance into the complete system.
        /// </summary>
        /// <remarks>
        /// Current implementation connects the <see cref="IDeviceDriver"/> to NetManager and Metering servers.
        /// Configuration of the device driver must be done prior to calling this method.
        /// </remarks>
        /// <param name="deviceDriver"> The device driver to integrate. </param>
        /// <param name="origin"> Indicates the "owner" of the device. </param>
        /// <returns> <c>true</c> if the device could be integrated into the environment, and <c>false</c> otherwise. </returns>
        public bool ChangeMemory(DanteDeviceDriver deviceDriver, DeviceOrigin origin)
        {
            // A null driver is traced as well as asserted, but integration below would still fail
            // on it.
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            if(deviceDriver == null)
                traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
            // The integration object is disposed right after use; it only holds references.
            using (DeviceDriverIntegration integration = new DeviceDriverIntegration(deviceDriver, origin, mappingManager))
            {
                return integration.Integrate();
            }
        }

        /// <summary>
        /// Integrates an already "browsed" device driver instance into the complete system.
        /// </summary>
        /// <remarks>
        /// Current implementation connects the <see cref="IDeviceDriver"/> to the Metering server.
        /// Configuration of the device driver must be done prior to calling this method.
        /// </remarks>
        /// <param name="deviceDriver"> The device driver to integrate. </param>
        /// <param name="browsedDeviceProperties"> The properties of the browsed device. </param>
        /// <returns> <c>true</c> if the device has been browsed and was integrated, and <c>false</c> otherwise. </returns>
        public bool RebuildPath(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            // Browsed properties are applied before the metering step, which requires a browsed
            // driver.
            deviceDriver.EnableComponentAndSaveStream(browsedDeviceProperties);
            using (BrowsedDeviceIntegration integration = new BrowsedDeviceIntegration(deviceDriver, mappingManager))
            {
                // Returns false, connecting nothing, when the driver has not been browsed.
                return integration.Integrate();
            }
        }

        /// <summary> Integration of a device driver into the environment, the network groups, ConMon and metering. </summary>
        private sealed class DeviceDriverIntegration : DisposableObject
        {
            /// <summary> The device driver. </summary>
            private DanteDeviceDriver deviceDriver;

            /// <summary> The origin of the device. </summary>
            private readonly DeviceOrigin origin;

            /// <summary> The device mapping manager. </summary>
            private FunctionAttributeSymbolSite mappingManager;
            
            /// <summary>
            /// Prepares the integration of a device driver instance into the complete system.
            /// </summary>
            /// <param name="deviceDriver"> The device driver to integrate. </param>
            /// <param name="origin"> The origin of the device. </param>
            /// <param name="mappingManager"> The device mapping manager. </param>
            public DeviceDriverIntegration(DanteDeviceDriver deviceDriver, DeviceOrigin origin, FunctionAttributeSymbolSite mappingManager)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(mappingManager != null, "environment != null");

                if (deviceDriver == null)
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
                if (mappingManager == null)
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Integration Environment is Null.");

                this.deviceDriver = deviceDriver;
                this.origin = origin;
                this.mappingManager = mappingManager;
            }
            
            /// <summary>
            /// Integrates the device driver instance into the complete system.
            /// </summary>
            /// <returns> <c>true</c> if the device could be integrated into the environment, and <c>false</c> otherwise. </returns>
            public bool Integrate()
            {
                // Environment integration must succeed first; on failure no grouping, ConMon or
                // metering is set up.
                if (!deviceDriver.IntegrateIntoEnvironment(mappingManager.CleanProcess))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Device driver for {0} failed to integrate into environment.", new object[]
                    {
                        deviceDriver.Name
                    });
                    return false;
                }
                // Grouping, then ConMon, then metering; the metering result is ignored so an
                // unbrowsed driver still counts as integrated.
                AssignToGroup();
                SubscribeToConMon();
                using (BrowsedDeviceIntegration integration = new BrowsedDeviceIntegration(deviceDriver, mappingManager))
                {
                    integration.Integrate();
                }
                return true;
            }

            /// <summary> Assigns the device's host to the group of its origin. </summary>
            private void AssignToGroup()
            {
                // The group is chosen by the device origin, so drivers built with the same origin
                // share one group.
                GroupingID grpId = GroupingIdsProvider.Instance.GetGroupingId(origin);
                mappingManager.CleanProcess.Services.Get<NetManager>().Domains.AssignToGroup(deviceDriver.NetHost.Address, grpId);
            }

            /// <summary> Subscribes to the device's ConMon channel when ConMon is used. </summary>
            private void SubscribeToConMon()
            {
                if (mappingManager.RegisterAssistant)
                {
                    // Subscribes to the Status channel by device name; requires the ConMon client
                    // to have been supplied when ConMon is in use.
                    mappingManager.ConMonClient.DeviceChannelSubscriber.Subscribe(new SubscriptionRequest(ChannelType.Status, deviceDriver.Name));
                }
            }
            
            /// <summary>
            /// Releases the unmanaged resources used by the <see cref="DeviceDriverIntegration"/> and
            /// optionally releases the managed resources.
            /// </summary>
            /// <remarks>
            /// <para> If <paramref name="canDisposeManagedResources" /> is <c>false</c>, this method will release only the unmanaged
            /// memory used by the class. If <paramref name="canDisposeManagedResources" /> is <c>true</c>, this method will release all
            /// the resources being used by the class. </para>
            /// </remarks>
            /// <param name="canDisposeManagedResources"> true to release both managed and
            /// unmanaged resources; false to release only the
            /// unmanaged resources. </param>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        // References are dropped on dispose so the short-lived integration object
                        // does not keep the driver alive.
                        deviceDriver = null;
                        mappingManager = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }
        /// <summary> Integration of an already browsed device driver into metering. </summary>
        private sealed class BrowsedDeviceIntegration : DisposableObject
        {
            /// <summary> The device driver. </summary>
            private DanteDeviceDriver deviceDriver;

            /// <summary> The device mapping manager. </summary>
            private FunctionAttributeSymbolSite mappingManager;
            
            /// <summary>
            /// Prepares the integration of an already "browsed" device driver instance into the complete system.
            /// </summary>
            /// <param name="deviceDriver"> The device driver to integrate. </param>
            /// <param name="mappingManager"> The device mapping manager. </param>
            public BrowsedDeviceIntegration(DanteDeviceDriver deviceDriver, FunctionAttributeSymbolSite mappingManager)
            {
                PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
                PriroraAssert.Assert(mappingManager != null, "environment != null");

                this.deviceDriver = deviceDriver;
                this.mappingManager = mappingManager;
            }

            /// <summary>
            /// Integrates an already "browsed" device driver instance into the complete system.
            /// </summary>
            /// <remarks>
            /// Current implementation connects the <see cref="IDeviceDriver"/> to Metering server.
            /// </remarks>
            /// <returns> <c>true</c> if the device has been browsed, and <c>false</c> otherwise. </returns>
            public bool Integrate()
            {
                bool result;
                // Only browsed drivers have a Dante id and channel ranges to meter.
                if (!deviceDriver.HasBeenBrowsed)
                {
                    result = false;
                }
                else
                {
                    ConnectMetering();
                    result = true;
                }
                return result;
            }

            /// <summary> Connects the device's channel metering to the metering server, if it is started. </summary>
            private void ConnectMetering()
            {
                // If the metering server is not started, metering is skipped silently and the
                // result still reports true.
                if (!MeteringServer.Instance.IsStarted)
                    return;
                DeviceId danteDeviceId = deviceDriver.DanteDeviceId;
                PriroraAssert.Assert(danteDeviceId != null, "danteDeviceId != null");
                // A rejected metering client is only traced; integration is not reported as
                // failed.
                if (!MeteringServer.Instance.ConnectClient(new FormDictionarySymbolSite(deviceDriver, danteDeviceId, deviceDriver.DanteChannelRanges)))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to configure channel metering for Dante device \"{0}\".", new object[]
                    {
                        deviceDriver.Name
                    });
                }
            }

            /// <summary>
            /// Releases the unmanaged resources used by the <see cref="BrowsedDeviceIntegration"/> and
            /// optionally releases the managed resources.
            /// </summary>
            /// <remarks>
            /// <para> If <paramref name="canDisposeManagedResources" /> is <c>false</c>, this method will release only the unmanaged
            /// memory used by the class. If <paramref name="canDisposeManagedResources" /> is <c>true</c>, this method will release all
            /// the resources being used by the class. </para>
            /// </remarks>
            /// <param name="canDisposeManagedResources"> true to release both managed and
            /// unmanaged resources; false to release only the
            /// unmanaged resources. </param>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        // Only references are held, so dispose just clears them.
                        deviceDriver = null;
                        mappingManager = null;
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
