namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.TempestDante.IODevice;
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     Base for emulated hardware that does not provide audio channel drivers.
    /// </summary>
    internal abstract class EmulatorHardwareAdaptor : IProvidesAudioChannelDrivers, IDisposable
    {
        #region IDisposable Implementation

        /// <summary>
        /// Releases all resources used by this <see cref="EmulatorHardwareAdaptor"/>.
        /// </summary>
        public abstract void Dispose();

        #endregion IDisposable Implementation

        /// <summary>
        /// Gets all DanteDeviceIO. Not supported.
        /// </summary>
        /// <value>Always throws <see cref="NotSupportedException"/>.</value>
        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels
        {
            // Emulated hardware has no channel drivers; callers must not enumerate this through
            // the interface.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the routing mapped channels. Not supported.
        /// </summary>
        /// <value>Always throws <see cref="NotSupportedException"/>.</value>
        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels
        {
            // Same rule as AllChannels: any access throws.
            get { throw new NotSupportedException(); }
        }
    }
}
