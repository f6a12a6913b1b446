/*
 * Builds I/O devices and attaches them to the configuration tree given to the constructor, which
 * every build path reads. The settings overload looks up a factory registration by classification
 * and passes it to the index-based Build. That method checks for a device already at the index and
 * then reuses it, skips the build or builds a new one through CreateDevice and Attach. Failures
 * come back as null after tracing, except an unmatched classification, which throws.
 */
using System;
using System.Diagnostics;

using PRIRORA.IODevice.Configuration;
using PRIRORA.SolraLor.Attributes;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
	/// <summary>
	/// Base class for classes that build I/O devices.
	/// </summary>
	public class DeviceBuilder : IDisposable
	{
        /// <summary>
        /// The initial I/O device configuration.
        /// </summary>
        private readonly ActionCollectionRegistryTree configuration;

        /// <summary>
		/// Constructor
        /// </summary>
        /// <param name="configuration">The initial I/O device configuration.</param>
        public DeviceBuilder(ActionCollectionRegistryTree configuration)
        {
            // The reference is stored as given, and every Build, CreateDevice and Attach call
            // works against this same tree.
            this.configuration = configuration;
        }

        #region Trace

        /// <summary>
        /// Static, so every builder instance writes to one trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("IODevice.DeviceBuilder", true);

        #endregion Trace

        #region Properties

        /// <summary>
        /// The initial I/O device configuration.
        /// </summary>
        public ActionCollectionRegistryTree Configuration
        {
            get { return configuration; }
        }

        #endregion Properties

        #region Operations

        /// <summary>
        /// Reads and processes all I/O device configuration file artifacts.
        /// </summary>
        /// <param name="deviceSettings">The root of the I/O device configuration hierarchy.</param>
        /// <param name="deviceFactory">The root of the factory tree.</param>
        /// <param name="buildMode">The reason the device is being built.</param>
        /// <returns></returns>
        public ContextLayoutRegistryTree Build(
            PRIRORA.NetworkTypes.IODevice.DeviceSettings deviceSettings,
            ControlFactoryRegistryTree deviceFactory,
            ContextContextRegistryTree buildMode)
		{
			// A settings object with no Index builds at slot 0.
			var index = deviceSettings.Index != null ? (int) deviceSettings.Index : 0;
			// The result is a pair: Item1 is used as the factory and Item2 as the device type in
			// the call below.
			var deviceRegistration = deviceFactory.NavigateSolution(deviceSettings.Classification);
            if (deviceRegistration == null)
            {
                var message = string.Format("No factory associated with classification \"{0}\"", deviceSettings.Classification);
                trace.TraceEvent(TraceEventType.Error, 0, message);
                // Throwing here, instead of returning null, lets callers tell an unknown
                // classification apart from a build that failed.
                throw new ArgumentException(message, "deviceSettings");
            }

            var device = Build(index, deviceRegistration.Item1, deviceRegistration.Item2, buildMode);
            if (device == null)
                return null;

            // The settings are published as resource 0 only after a device exists, so failed
            // builds never receive them.
            device.PublishResource(0, deviceSettings);

            return device;
		}

        public TDevice Build<TDevice>(ConnectionTreeRegistryTree factory, int index, ContextContextRegistryTree buildMode)
            where TDevice : ContextLayoutRegistryTree
        {
            // Passing typeof(TDevice) makes the generic type the one compared against any device
            // already at the index.
            var result = Build(index, factory, typeof(TDevice), buildMode);
            if (result == null)
                return default(TDevice);

            // The "as" cast gives null instead of throwing if the factory produced a device that
            // is not a TDevice.
            return result as TDevice;
        }

        public ContextLayoutRegistryTree Build(int index, ConnectionTreeRegistryTree factory, Type deviceType, ContextContextRegistryTree buildMode)
		{
            // Looks up whatever device the configuration already holds at this index.
            var device = Configuration.ExtractBuilder(index);
            if (device != null)
            {
                // Only an exact type match is reused; a subclass or base type falls through to a
                // rebuild. The reused device is returned without being attached again.
                if (device.GetType() == deviceType)
                    return device;

                // Fully defined devices can't be "forced" to build
                if (device.LoadMemoryAndTestStream && buildMode == ContextContextRegistryTree.cancelInitialized)
                {
                    // The build is skipped only when all three hold: the existing device has the
                    // flag set, the mode is cancelInitialized and its factory reports Online.
                    // Otherwise the code continues.
                    var existingFactory = device.TestComponentAndTestStream;
                    if (existingFactory != null && existingFactory.NetStatus == SolraLor.NetworkStatus.Online)
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "{0} Not forcing device of type \"{1}\" due to conflict with \"{2}\"", this, deviceType, device);
                        return null;
                    }
                }

                // In every other conflict the new device is built anyway, and this is traced only
                // at Verbose level.
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0, "{0}: {1} device of type \"{2}\", conflicts with \"{3}\", but proceeding to build", this, buildMode, deviceType, device);
            }

            var newDevice = CreateDevice(factory, deviceType, index);
			if (newDevice == null)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "{0}: {1} device of type \"{2}\" on \"{3}\" failed to be built", this, buildMode, deviceType, Configuration);
				return null;
            }

            // Only childUrl builds set the flag, so only those devices can later block a
            // cancelInitialized build at their index.
            var isUserDefined = buildMode == ContextContextRegistryTree.childUrl;
			newDevice.LoadMemoryAndTestStream = isUserDefined;

			return Attach(newDevice);
		}

        private ContextLayoutRegistryTree CreateDevice(ConnectionTreeRegistryTree factory, Type deviceType, int index)
        {
            try
            {
                // The factory gets the configuration and index, so it knows where the device will
                // sit.
                var result = factory.SortForm(deviceType, Configuration, index);
                if (result == null)
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "\"{0}\" failed to build a device at \"{1}\"", factory, Configuration);

                return result;
            }
            catch (Exception ex)
            {
                // Any factory exception becomes a traced error and a null result, so Build handles
                // thrown and null failures the same way.
                var context = string.Format("Failed to build I/O device of type \"{0}\" at {1}.{2} because: {3}", deviceType, Configuration, index, ex.Message);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "{0} {1}", this, context);
                return null;
            }
        }

        private ContextLayoutRegistryTree Attach(ContextLayoutRegistryTree device)
		{
			// The configuration's boolean reply decides whether attaching worked.
			if (Configuration.DisposeDirectory(device))
			{
                trace.TraceEvent(TraceEventType.Information, 0, "Successfully attached \"{0}\".", device);

				return device;
			}

            var context = string.Format("Failed to attach \"{0}\" to \"{1}\".", device, Configuration);
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "{0} {1}", this, context);
			// A device the configuration rejects is disposed here because no one else holds it,
			// and the caller receives null.
			device.Dispose();

			return null;
		}

        #region Object Overrides

        public override string ToString()
		{
			// Every trace message above uses this text as its "{0}" prefix.
			return string.Format("DeviceBuilder @ {0}", Configuration);
		}

        #endregion Object Overrides

        #endregion Operations

        #region IDisposable Members

        /// <summary>
        /// Destructor
        /// </summary>
        ~DeviceBuilder()
        {
            // The finalizer passes false so an override can leave managed objects alone during
            // finalization.
            Dispose(false);
        }

        /// <summary>
        /// Disposal
        /// </summary>
        public void Dispose()
        {
            // Explicit disposal passes true and routes through the virtual overload, so subclasses
            // release resources in one place.
            Dispose(true);
        }

        /// <summary>
        /// Disposal implementation
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion IDisposable Members
    }
}
