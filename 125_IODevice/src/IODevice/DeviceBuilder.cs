/*
 * Builds I/O devices through factories and attaches them to one group. A settings-based entry
 * point resolves the classification to a factory and device type, builds or reuses the device,
 * then applies the settings to it. The core builder first checks the slot at the subindex: it
 * reuses a device of the exact requested type, and it declines to displace an overridable device
 * whose core still works. Otherwise it builds a new device, catching factory exceptions, and
 * attaches it. A device the group refuses is disposed. Failures are traced and, for exceptions and
 * refused attachments, also posted to the status bar.
 */
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using System;
using System.Diagnostics;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// A device factory that builds, configures and assigns devices to a group provider.
    /// </summary>
    public class DeviceBuilder : IDisposable
    {
        /// <summary>
        /// All lookups, builds and attachments go through this one group.
        /// </summary>
        private readonly PaneTable group;

        public DeviceBuilder(PaneTable group)
        {
            this.group = group;
        }

        /// <summary>
        /// The group provider the device builder assigns devices to.
        /// </summary>
        public PaneTable Group
        {
            get { return group; }
        }

        private static readonly SeverityTraceSource _eventSource =
            new SeverityTraceSource("IODevice.DeviceBuilder", true);

        public TeltanexToken CreateDevice(DeviceSettings deviceSettings, DeploymentHelper factories, SolutionSite ioSlotId)
        {
            // A missing Index means slot 0; an Index of 3 means slot 3.
            int subindex = deviceSettings.Index != null ? deviceSettings.Index.Value : 0;
            // Item1 of the result is the factory and Item2 the device type, as passed on below.
            var factory = factories.AttachContext(deviceSettings.Classification);

            if (factory == null)
            {
                string text = string.Format("No factory associated with classification \"{0}\"",
                    deviceSettings.Classification);
                // The error is traced before it is thrown, so it is recorded even if a caller
                // catches the exception.
                _eventSource.TraceEvent(TraceEventType.Error, 0, text);
                throw new ArgumentException(text, "deviceSettings");
            }
            var device = CreateDevice(subindex, factory.Item1, factory.Item2, ioSlotId);

            // Null means the build failed or an existing device was kept in place, and no settings
            // are applied. A reused existing device does get the settings applied.
            if (device == null)
                return null;
            device.AllocateStub(0, deviceSettings);
            return device;
        }

        /// <summary>
        /// The as-cast yields null when the device found or built is not a T.
        /// </summary>
        public T GetDevice<T>(IconLayout factory, int subindex, SolutionSite ioSlotId)
            where T : TeltanexToken
        {
            var device = CreateDevice(subindex, factory, typeof(T), ioSlotId);

            if (device == null)
                return null;
            return device as T;
        }

        public TeltanexToken CreateDevice(int subindex, IconLayout factory,
            Type deviceType, SolutionSite ioSlotId)
        {
            var exDevice = group.ToggleConnection(subindex);
            if (exDevice != null)
            {
                // The type must match exactly, so a device of a derived type counts as a conflict.
                if (exDevice.GetType() == deviceType)
                    return exDevice; // Device already exists - use it.
                // An overridable device is replaced here only if its core cannot be used; a usable
                // core leaves the existing device in place and returns null.
                if (exDevice.ChangeServer && ioSlotId == SolutionSite.sessionPosition)
                {   // If the existing device is overridable, and this device is an output then
                    // only force a new device if the core can't be used.

                    var core = exDevice.HideControl;
                    // Example: with an overridable device in the slot, a sessionPosition request
                    // and a core whose status is not Failure, null is returned. A null or failed
                    // core lets the build go ahead.
                    if (core != null && core.NetStatus != NetworkStatus.Failure)
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                            "{0} Not forcing device of type \"{1}\" due to conflict with \"{2}\"",
                            this, deviceType, exDevice);
                        return null;
                    }
                }
                // Every other conflict reaches this point. The existing device is not removed here
                // before the new one is built and attached.
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0}: {1} device of type \"{2}\", conflicts with \"{3}\", but proceeding to build",
                    this, ioSlotId, deviceType, exDevice);
            }

            var newDevice = SafeBuildDevice(factory, deviceType, subindex);
            if (newDevice == null)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                "{0}: {1} device of type \"{2}\" on \"{3}\" failed to be built",
                this, ioSlotId, deviceType, group);
                return null;
            }
            // Only userDataAvailable devices become overridable, which is what lets a later
            // sessionPosition request replace them when their core fails.
            newDevice.ChangeServer = ioSlotId == SolutionSite.userDataAvailable;
            return AssignDevice(newDevice);
        }

        /// <summary>
        /// Turns factory exceptions into a null result, so callers deal only with null.
        /// </summary>
        private TeltanexToken SafeBuildDevice(IconLayout factory, Type deviceType, int subindex)
        {
            string err;
            try
            {
                var device = factory.CreateDeviceDriver(deviceType, group, subindex);

                if (device != null)
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                        "Built \"{0}\" pending attachment to \"{1}\"",
                        device, group);
                }
                else
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                        "Factory \"{0}\" failed to build a device at \"{1}\"",
                        factory, group);
                }
                return device;
            }
            catch (Exception ex)
            {
                err = string.Format("Failed to build I/O device of type \"{0}\" at {1}.{2} because: {3}",
                    deviceType, group, subindex, ex.Message);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0,
                    "{0} {1}", this, err);
                StatusBar.NetworkConverterPaneSite.AttachAssistant(new ErrorMsgEventArgs(err, 15));
                return null;
            }
        }

        private TeltanexToken AssignDevice(TeltanexToken device)
        {
            // When UncheckAddin returns false, the group has not taken the device, so this builder
            // disposes it.
            if (group.UncheckAddin(device))
                return device;
            string text = string.Format("Failed to attach \"{0}\" to \"{1}\"", device, group);
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0,
                "{0} {1}", this, text);
            StatusBar.NetworkConverterPaneSite.AttachAssistant(new ErrorMsgEventArgs(text, 15));
            device.Dispose();
            return null;
        }

        public override string ToString()
        {
            // Used as the leading "{0}" in this class's trace messages.
            return string.Format("DeviceBuilder @ {0}", group);
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose() does not suppress finalization, so Dispose(false) still runs here after
        /// Dispose(true). Overrides must cope with being called twice.
        /// </summary>
        ~DeviceBuilder()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose this builder.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Override in inheriting classes in order to dispose unmanaged resources. Override this, not
        /// <see cref="Dispose()"/>. 
        /// </summary>
        /// <param name="disposing">True if called from <see cref="Dispose()"/>, don't dispose managed
        /// resources if false.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
