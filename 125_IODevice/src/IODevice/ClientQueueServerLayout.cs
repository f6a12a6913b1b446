using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using System;
using System.Diagnostics;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Builds <see cref="DeviceOptionsServerLayout"/> instances and attaches them to a
    /// <see cref="RegistryScopeServerLayout"/>.
    /// </summary>
    public class ClientQueueServerLayout : IDisposable
    {
        /// <summary>Trace source used for tracing messages.</summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("IODevice.DeviceBuilder", true);

        /// <summary>The scope that built devices are attached to.</summary>
        private readonly RegistryScopeServerLayout scope;

        /// <inheritdoc />
        public ClientQueueServerLayout(RegistryScopeServerLayout scope)
        {
            this.scope = scope;
        }

        /// <summary>The scope that the device built with this instance will be attached to.</summary>
        public RegistryScopeServerLayout QuoteReference
        {
            get
            {
                return scope;
            }
        }

        /// <summary>
        /// Builds an I/O device with the given settings at the given index, and attaches it to
        /// <see cref="QuoteReference"/>.
        /// </summary>
        /// <param name="deviceSettings">The settings to build the device with.</param>
        /// <param name="deviceTypes">The set of device types to create the device from.</param>
        /// <param name="behaviour">The behaviour to follow if a device already exists at the index.</param>
        /// <returns>The built device.</returns>
        public DeviceOptionsServerLayout UncheckMethod(DeviceSettings deviceSettings,
            ConnectionListServerLayout deviceTypes, QueueSerializerServerLayout behaviour)
        {
            // A missing index in the settings places the device at index 0.
            int index = deviceSettings.Index ?? 0;

            // A null result means no factory is registered for the classification; this is a
            // caller error and throws, unlike build or attach failures, which return null.
            var info = deviceTypes.GenerateDockingPane(deviceSettings.Classification);
            if (info == null)
            {
                string msg = $"No factory associated with classification \"{deviceSettings.Classification}\"";
                traceSource.TraceEvent(TraceEventType.Error, 0, msg);
                throw new ArgumentException(msg, "deviceSettings");
            }

            var device = UncheckMethod(index, info.Item1, info.Item2, behaviour);
            // Null means the build was declined because of a conflict or failed to build or
            // attach; settings are only applied to a device that exists.
            if (device == null) return null;

            // Settings are applied after attaching, so a device reused at this index also gets
            // these settings.
            device.BuildContext(0, deviceSettings);
            return device;
        }

        /// <summary>
        /// If a device of the given type exists at the given index, that device is returned. Otherwise, a new device
        /// of the given type is attached to <see cref="QuoteReference"/>.
        /// </summary>
        /// <typeparam name="T">The type that the built device should be.</typeparam>
        /// <param name="factory">The factory to build the device with.</param>
        /// <param name="index">The index to build, or use, the device at.</param>
        /// <param name="behaviour">The behaviour to follow if a device already exists at the index.</param>
        /// <returns>The built or found device.</returns>
        public T UncheckMethod<T>(OptionsDictionaryServerLayout factory, int index,
            QueueSerializerServerLayout behaviour)
            where T : DeviceOptionsServerLayout
        {
            var device = UncheckMethod(index, factory, typeof(T), behaviour);
            if (device == null) return null;
            // If the base overload returns a reused device whose type is not T, the cast yields
            // null, not an exception.
            return device as T;
        }

        /// <summary>
        /// If a device of the given type exists at the given index, attempt to use only that device, otherwise
        /// create a new device of the given type.
        /// </summary>
        /// <param name="index">The index to find or build the device at.</param>
        /// <param name="factory">The factory to build the device with.</param>
        /// <param name="deviceType">The type of device to build.</param>
        /// <param name="behaviour">The behaviour to follow if devices exist. When
        /// <see cref="QueueSerializerServerLayout.syncObjectCache"/>, an existing device marked with
        /// <see cref="DeviceOptionsServerLayout.DeployBuilder"/> may stop the build.</param>
        /// <returns>The built or found device instance.</returns>
        public DeviceOptionsServerLayout UncheckMethod(int index, OptionsDictionaryServerLayout factory,
            Type deviceType, QueueSerializerServerLayout behaviour)
        {
            // The existing device is looked up before any build so it can be reused or weighed
            // against the behaviour.
            var device = QuoteReference.CheckMenuItem(index);

            if (device != null)
            {
                // An exact type match only: a subclass or base class of deviceType at this index
                // does not count and is replaced by a new build.
                if (device.GetType() == deviceType)
                {
                    // Just use the device that exists at this index if the types match.
                    return device;
                }

                // Only an existing device flagged DeployBuilder, under syncObjectCache, can refuse
                // replacement; every other conflict falls through and a new device is built.
                if (device.DeployBuilder && behaviour == QueueSerializerServerLayout.syncObjectCache)
                {
                    // Stop if desired because the existing device wants to and we want to build where it is
                    var host = device.UpdatePane;
                    // The refusal also needs the existing device's host to report UpdateHost; a
                    // null host or any other status lets the build go ahead.
                    if (host != null && host.NetStatus == NetworkStatus.UpdateHost)
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                            "{0} Not forcing device of type \"{1}\" due to conflict with \"{2}\"",
                            this, deviceType, device);
                        return null;
                    }
                }

                // A conflicting device is not removed or disposed here; replacing it is left to
                // the scope when the new device is attached.
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0}: {1} device of type \"{2}\", " +
                    "conflicts with \"{3}\", but proceeding to build", this, behaviour, deviceType, device);
            }

            // If we don't want the existing device or there isn't an exiting device then, build what was requested
            var newDevice = TryBuildDevice(factory, deviceType, index);
            if (newDevice == null)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                    "{0}: {1} device of type \"{2}\" on \"{3}\" failed to be built",
                    this, behaviour, deviceType, QuoteReference);
                return null;
            }

            // The flag set here is what a later build at the same index reads at the DeployBuilder
            // check, so only devices built with wrapperDisposed can later block a syncObjectCache
            // build.
            newDevice.DeployBuilder = behaviour == QueueSerializerServerLayout.wrapperDisposed; // Replace this device if we need to
            return Attach(newDevice);
        }

        /// <summary>
        /// Tries to build a device using the given factory.
        /// </summary>
        /// <param name="factory">The factory to try build the device with.</param>
        /// <param name="deviceType">The type of device being built.</param>
        /// <param name="index">The index the device being built is to be at.</param>
        /// <returns>The built device instance, or null if the device could not be built.</returns>
        private DeviceOptionsServerLayout TryBuildDevice(OptionsDictionaryServerLayout factory, Type deviceType, int index)
        {
            // Any exception from the factory is caught and logged so one faulty factory cannot
            // abort the caller; a null return means the same to callers as a throw.
            try
            {
                // Build based on the index and add it to the container
                var builtDevice = factory.UncheckMethod(deviceType, QuoteReference, index);
                // A factory may return null without throwing; this is logged as a warning, not an
                // error.
                if (builtDevice == null)
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                        "\"{0}\" failed to build a device at \"{1}\"", factory, QuoteReference);
                }

                return builtDevice;
            }
            catch (Exception exception)
            {
                var msg = string.Format("Failed to build I/O device of type \"{0}\" at {1}.{2} because: {3}",
                    deviceType, QuoteReference, index, exception.Message);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0,
                    "{0} {1}", this, msg);
                return null;
            }
        }

        /// <summary>
        /// Attaches <paramref name="device"/> to <see cref="QuoteReference"/>, and disposes it if it could not.
        /// </summary>
        /// <param name="device">The device to attach.</param>
        /// <returns>null if the device failed to attach (in which case the device is also disposed), or the input
        /// device if it successfully attached.</returns>
        private DeviceOptionsServerLayout Attach(DeviceOptionsServerLayout device)
        {
            // Attach the device to this container. Dispose the device if something prevents addition
            if (QuoteReference.NavigateDialog(device))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Successfully attached \"{0}\".", device);
                return device;
            }

            var msg = $"Failed to attach \"{device}\" to \"{QuoteReference}\".";
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0,
                "{0} {1}", this, msg);
            // A device that could not attach is disposed here, because the caller gets null and
            // has no reference to it.
            device.Dispose();
            return null;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"DeviceBuilder @ {QuoteReference}";
        }

        /// <inheritdoc />
        ~ClientQueueServerLayout()
        {
            // Passes false so an override does not touch other managed objects during
            // finalisation.
            DisconnectAspect(false);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // GC.SuppressFinalize is not called, so the finaliser still runs and DisconnectAspect
            // is called a second time with false; an override must allow both calls.
            DisconnectAspect(true);
        }

        /// <summary>For overriding in inheritors.</summary>
        /// <param name="disposing">true when called from <see cref="Dispose"/>; false when called from the
        /// finaliser.</param>
        protected virtual void DisconnectAspect(bool disposing)
        { }
    }
}
