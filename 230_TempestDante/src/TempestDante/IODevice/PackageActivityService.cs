/*
 * Both channel listings are implemented explicitly and throw NotSupportedException when read
 * through IProvidesAudioChannelDrivers. Disposal is left abstract for derived classes.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.TempestDante.IODevice;

    internal abstract class PackageActivityService :
        IProvidesAudioChannelDrivers
    {
        #region IProvidesAudioChannelDrivers
        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels
        {
            get { throw new NotSupportedException(); }
        }

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels
        {
            get { throw new NotSupportedException(); }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Abstract, so every concrete subclass must supply its own cleanup.
        /// </summary>
        public abstract void Dispose();
        #endregion
    }
}
