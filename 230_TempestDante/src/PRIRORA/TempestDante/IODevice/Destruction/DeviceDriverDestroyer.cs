/*
 * Tears down a Dante device driver in a fixed order: the shared disintegrator releases the
 * driver's external registrations, then the driver is force-removed from the host's device
 * collection, and only then is it disposed. The container creates this part as a single shared
 * instance. The constructor also publishes that instance through the static Instance property.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.Severity;

// ReSharper disable once CheckNamespace
namespace PRIRORA.TempestDante.IODevice.Destruction
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class DeviceDriverDestroyer
    {
        // ReSharper disable once MemberCanBePrivate.Local
        private static DeviceDriverDestroyer instance;

        private readonly global::PRIRORA.TempestDante.IODevice.DeviceDriverDisintegrator disintegrator;

        [ImportingConstructor]
        private DeviceDriverDestroyer(global::PRIRORA.TempestDante.IODevice.DeviceDriverDisintegrator disintegrator)
        {
            this.disintegrator = disintegrator;
            // Instance is assigned only here, so it reads null until the container has created
            // this part.
            Instance = this;
        }

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDestroyer");

        public static DeviceDriverDestroyer Instance
        {
            get => instance;
            private set => instance = value;
        }

        /// <summary>
        ///     Attempt to tear down the <see cref="DanteDeviceDriver" />.
        /// </summary>
        /// <param name="deviceDriver">The device driver to tear down.</param>
        public void TearDownDeviceDriver(DanteDeviceDriver deviceDriver)
        {
            Log.TraceEvent(TraceEventType.Information, 0, @"TearDownDeviceDriver({0}).", deviceDriver);

            disintegrator.Disintegrate(deviceDriver);
            RemoveFromHost(deviceDriver);

            // Disposal comes last so that the disintegrator and the host removal still work on a
            // driver that has not been disposed.
            deviceDriver.Dispose();
        }

        private void RemoveFromHost(DanteDeviceDriver deviceDriver)
        {
            DanteDevicesHost.Instance.HostedDevices.Remove(deviceDriver, DeviceCollection.RemovalPolicy.Force);
        }
    }
}
