/*
 * Base class for composed builders that react to the lifecycle of hosted Dante devices. Once its
 * imports are satisfied, it subscribes to the hosted collection's add and remove events. On add,
 * it hooks each driver's integration, name-change and ready-for-audio-routing events; on remove,
 * it unhooks them. The integration and routing-readiness handlers detach themselves before calling
 * their overrides, so those fire once per subscription, while name changes keep arriving. Derived
 * classes override the empty virtual Handle methods.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public abstract class DeviceComponentBuilder : IPartImportsSatisfiedNotification
    {
        /// <remarks>
        /// Called only by derivative classes.
        /// </remarks>
        protected DeviceComponentBuilder()
        {
        }

        /// <summary>
        /// Runs after composition has satisfied this part's imports; the device events are hooked
        /// before HandleImportsSatisfied runs.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            DeviceCollection devices = DanteDevicesHost.Instance.HostedDevices;
            devices.AddedDevice += OnDeviceAdded;
            devices.RemovedDevice += OnDeviceRemoved;
            HandleImportsSatisfied();
        }

        private void OnDeviceAdded(object ignored, DeviceEventArgs args)
        {
            // The cast requires every hosted device driver to be a DanteDeviceDriver; any other
            // type throws InvalidCastException here.
            var deviceDriver = (DanteDeviceDriver)args.DeviceDriver;
            deviceDriver.IntegratedIntoEnvironment += OnDeviceIntegrated;
            deviceDriver.NameChanged += OnDeviceNameChanged;
            deviceDriver.DanteRoutingDeviceHost.ReadyForAudioRouting += OnDeviceReadyForAudioRouting;
            HandleDeviceAdded(deviceDriver);
        }

        private void OnDeviceRemoved(object ignored, DeviceEventArgs args)
        {
            var deviceDriver = (DanteDeviceDriver)args.DeviceDriver;
            // These removals undo the subscriptions made in OnDeviceAdded before
            // HandleDeviceRemoved is called.
            deviceDriver.IntegratedIntoEnvironment -= OnDeviceIntegrated;
            deviceDriver.NameChanged -= OnDeviceNameChanged;
            deviceDriver.DanteRoutingDeviceHost.ReadyForAudioRouting -= OnDeviceReadyForAudioRouting;
            HandleDeviceRemoved(deviceDriver);
        }

        private void OnDeviceIntegrated(object sender, DeviceEventArgs args)
        {
            var deviceDriver = (DanteDeviceDriver)sender;
            // Unsubscribing first makes this one-shot, so later integration events from the same
            // driver do not reach HandleDeviceIntegrated.
            deviceDriver.IntegratedIntoEnvironment -= OnDeviceIntegrated;
            HandleDeviceIntegrated(deviceDriver);
        }

        private void OnDeviceNameChanged(object sender, EventArgs args)
        {
            HandleDeviceNameChanged((DanteDeviceDriver)sender);
        }

        private void OnDeviceReadyForAudioRouting(object sender, EventArgs e)
        {
            // The sender is the routing device host rather than the driver, so the driver is read
            // from it; the handler then detaches itself so readiness is handled once.
            var danteDeviceDriver = ((DanteRoutingDeviceHost)sender).DeviceDriver;
            danteDeviceDriver.DanteRoutingDeviceHost.ReadyForAudioRouting -= OnDeviceReadyForAudioRouting;
            HandleDeviceReadyForAudioRouting(danteDeviceDriver);
        }

        /// <summary>
        /// Empty defaults, so derived classes override only the events they need, and calling the
        /// base implementation does nothing.
        /// </summary>
        protected virtual void HandleImportsSatisfied() { }
        protected virtual void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver) { }
        protected virtual void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver) { }
        protected virtual void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver) { }
        protected virtual void HandleDeviceReadyForAudioRouting(DanteDeviceDriver deviceDriver) { }
        protected virtual void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver) { }

        /// <summary>
        /// Private nested part exported as a shared IServerBootstrapComponent and derived from
        /// InitComponentImporter over DeviceComponentBuilder; its own constructor only traces
        /// construction.
        /// </summary>
        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export(typeof(IServerBootstrapComponent))]
        private sealed class
            DeviceComponentBuilderInitialiser : InitComponentImporter<DeviceComponentBuilder>,
                                                IServerBootstrapComponent
        {
            [ImportingConstructor]
            private DeviceComponentBuilderInitialiser()
            {
                TraceConstruction();
            }

            public void TraceConstruction()
            {
                ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
            }
        }
    }
}
