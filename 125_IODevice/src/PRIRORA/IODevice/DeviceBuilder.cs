using System;
using System.Diagnostics;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    /// <summary>Concrete builder of devices.</summary>
    public class DeviceBuilder : IDisposable
    {
        /// <summary><see cref="SeverityTraceSource"/> instance for <see cref="DeviceBuilder"/> instances.</summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("IODevice.DeviceBuilder", SourceLevels.Information);

        /// <summary>The host on which devices are built.</summary>
        private readonly IHostsDevices m_devicesHost;

        /// <summary>Constructs a new instance of the <see cref="DeviceBuilder"/> class.</summary>
        /// <param name="devicesHost">The <see cref="PRIRORA.SolraLor.Domains.Host"/> on which to build the <see cref="DeviceDriverBase"/>.</param>
        public DeviceBuilder(IHostsDevices devicesHost)
        {
            PriroraAssert.Assert(devicesHost != null);
            m_devicesHost = devicesHost;
        }

        /// <summary>Gets the <see cref="PRIRORA.SolraLor.Domains.Host"/> on which to build <see cref="IODevice.DeviceDriverBase"/>s.</summary>
        /// <value>The <see cref="PRIRORA.SolraLor.Domains.Host"/> on which to build <see cref="IODevice.DeviceDriverBase"/>s.</value>
        public IHostsDevices DevicesHost { get { return m_devicesHost; } }

        /// <summary>Gets or builds <see cref="IODevice.DeviceDriverBase"/> as specified in <see cref="DeviceSettings"/>.</summary>
        /// <param name="deviceSettings"><see cref="DeviceSettings"/> specifying the device to be built.</param>
        /// <param name="deviceFactoryRegistry"><see cref="DeviceFactoryRegistry"/> to be used for lookup.</param>
        /// <param name="origin"><see cref="DeviceOrigin"/> of the instance to build.</param>
        /// <returns>Created instance or <c>null</c> if something goes wrong.</returns>
        public DeviceDriverBase GetOrBuildDevice(DeviceSettings deviceSettings, DeviceFactoryRegistry deviceFactoryRegistry, DeviceOrigin origin)
        {
            PriroraAssert.Assert(deviceFactoryRegistry != null);

            int? indexOnHost = deviceSettings.Index;
            int terminalLineCnt = indexOnHost.GetValueOrDefault();
            var factoryAndDeviceType = deviceFactoryRegistry.GetFactoryAndDeviceType(deviceSettings.Classification);
            if (factoryAndDeviceType == null)
            {
                var message = string.Format(
                    "No factory associated with classification \"{0}\"",
                    deviceSettings.Classification);
                traceSource.TraceEvent(TraceEventType.Error, 0, message);
                throw new ArgumentException(message, nameof(deviceSettings));
            }

            var devDriveQry = GetOrBuildDevice(terminalLineCnt, factoryAndDeviceType.Item1, factoryAndDeviceType.Item2, origin);
            if (devDriveQry == null)
            {
                return null;
            }
            devDriveQry.ApplySettings(0, deviceSettings);
            return devDriveQry;
        }

        /// <summary>Gets or creates device driver of given type which has a given <paramref name="indexOnHost"/>.</summary>
        /// <typeparam name="TDevice">The type of <see cref="DeviceDriverBase"/> to be built.</typeparam>
        /// <param name="factory">Factory for pre-allocated devices.</param>
        /// <param name="indexOnHost">The index on host.</param>
        /// <param name="origin"><see cref="DeviceOrigin"/> determining how to proceed in case instance of different type occupies the specified index.</param>
        /// <returns>Built (or pre-existing) instance or <c>null</c> if it's impossible to build or already there's device of different type at the index
        /// (and <paramref name="origin"/> is not <see cref="DeviceOrigin.Detected"/>).</returns>
        public TDevice GetOrBuildDevice<TDevice>(ICreatesDeviceDrivers factory, int indexOnHost, DeviceOrigin origin) where TDevice : DeviceDriverBase
        {
            var device = GetOrBuildDevice(indexOnHost, factory, typeof(TDevice), origin);
            if (device == null)
            {
                return default(TDevice);
            }

            var ret = device as TDevice;
            PriroraAssert.Assert(ret != null);
            return ret;
        }

        /// <summary>Gets or builds device driver of given value which has a given <paramref name="indexOnHost"/>.</summary>
        /// <param name="indexOnHost">The index on host in which terminal the device driver will be plugged.</param>
        /// <param name="factory">Factory for pre-allocated devices.</param>
        /// <param name="deviceType">Type of device driver to build.</param>
        /// <param name="origin"><see cref="DeviceOrigin"/> determining how to proceed in case instance of different type occupies the specified index.</param>
        /// <returns>Built (or pre-existing) instance or <c>null</c> if it's impossible to build or already there's device of different type at the index
        /// (and <paramref name="origin"/> is not <see cref="DeviceOrigin.Detected"/>).</returns>
        public DeviceDriverBase GetOrBuildDevice(int indexOnHost, ICreatesDeviceDrivers factory, Type deviceType, DeviceOrigin origin)
        {
            PriroraAssert.Assert(factory != null, "factory != null");
            PriroraAssert.Assert(deviceType != null, "deviceType != null");

            // check if there is already a device at these terminal and line number
            var alreadyExisting = DevicesHost.GetDeviceAtIndex(indexOnHost);
            if (alreadyExisting != null)
            {
                if (alreadyExisting.GetType() == deviceType)
                {
                    return alreadyExisting;
                }

                if (alreadyExisting.WasAutoDetected && origin == DeviceOrigin.Forced)
                {
                    var host = alreadyExisting.NetHost;
                    if (host != null && host.NetStatus == NetworkStatus.Online)
                    {
                        traceSource.TraceEvent(TraceEventType.Warning, 0, "{0} Not forcing device of type \"{1}\" due to conflict with \"{2}\"", this, deviceType, alreadyExisting);
                        return null;
                    }
                }

                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "{0}: {1} device of type \"{2}\", conflicts with \"{3}\", but proceeding to build",
                    this,
                    origin,
                    deviceType,
                    alreadyExisting);
            }

            var device = CreateDevice(factory, deviceType, indexOnHost);
            if (device == null)
            {
                traceSource.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0}: {1} device of type \"{2}\" on \"{3}\" failed to be built",
                    this,
                    origin,
                    deviceType,
                    DevicesHost);
                return null;
            }

            device.OrderDeploymentAndAddCommand();
            device.WasAutoDetected = origin == DeviceOrigin.Detected;

            return TryAttachDevice(device);
        }

        /// <summary>Allows for safe creation of device drivers.</summary>
        /// <param name="factory">Factory for pre-allocated devices.</param>
        /// <param name="deviceType">Type of device driver to build.</param>
        /// <param name="indexOnHost">The index on host in which the device driver will be plugged.</param>
        /// <returns>Created instance or <c>null</c> if the device driver could not be created.</returns>
        private DeviceDriverBase CreateDevice(ICreatesDeviceDrivers factory, Type deviceType, int indexOnHost)
        {
            PriroraAssert.Assert(factory != null, "factory != null");
            PriroraAssert.Assert(deviceType != null, "deviceType != null");

            try
            {
                var ret = factory.CreateDeviceDriver(deviceType, DevicesHost, indexOnHost);
                if (ret == null)
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, string.Format("\"{0}\" failed to build a device at \"{1}\"", factory, DevicesHost));
                }

                return ret;
            }
            catch (Exception ex)
            {
                string message = string.Format("Failed to build I/O device of type \"{0}\" at {1}.{2} because: {3}", deviceType, DevicesHost, indexOnHost, ex.Message);
                traceSource.TraceEvent(TraceEventType.Error, 0, "{0} {1}", this, message);
                return null;
            }
        }

        /// <summary>Attaches the device to the device host.</summary>
        /// <param name="device">The device to attach.</param>
        /// <returns>The device if the <paramref name="device"/> was successfully attached; otherwise <c>null</c>.</returns>
        private DeviceDriverBase TryAttachDevice(DeviceDriverBase device)
        {
            PriroraAssert.Assert(device != null);

            if (DevicesHost.AttachDevice(device))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("Successfully attached \"{0}\".", device));
                return device;
            }

            string message = string.Format("Failed to attach \"{0}\" to \"{1}\".", device, DevicesHost);
            traceSource.TraceEvent(TraceEventType.Error, 0, "{0} {1}", this, message);
            device.Dispose();

            return null;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("DeviceBuilder @ {0}", DevicesHost);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>Disposes instance taking <paramref name="canDisposeManagedObjects"/> into account.</summary>
        /// <param name="canDisposeManagedObjects">If set to <c>true</c> the managed objects will be disposed.</param>
        protected virtual void Dispose(bool canDisposeManagedObjects)
        {
        }
    }
}
