/*
 * Base for channel driver providers that cannot list channels. Both interface properties throw
 * NotSupportedException on access, so subclasses supply only Dispose.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.TempestDante.IODevice;
    using System;
    using System.Collections.Generic;

    internal abstract class UnsupportedChannelDriversProvider : IProvidesAudioChannelDrivers, IDisposable
    {
        protected UnsupportedChannelDriversProvider()
        {
        }

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public abstract void Dispose();
    }
}
