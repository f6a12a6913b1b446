/*
 * Abstract base for IProvidesAudioChannelDrivers whose explicit AllChannels and
 * RoutingMappedChannels getters both throw NotSupportedException, so derived classes only have to
 * supply Dispose.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    internal abstract class ChannelDriverProviderBase : IProvidesAudioChannelDrivers, IDisposable
    {
        protected ChannelDriverProviderBase()
        {
        }

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels
        {
            get { throw new NotSupportedException(); }
        }

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Derived classes must implement this; the base class has no fields of its own to release.
        /// </summary>
        public abstract void Dispose();
    }
}
