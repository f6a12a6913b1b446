/*
 * Abstract base that implements the channel-driver provider interface explicitly and leaves
 * disposal to subclasses; reading either channel sequence through the interface throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    internal abstract class AudioChannelDriverProviderBase : IProvidesAudioChannelDrivers, IDisposable
    {
        protected AudioChannelDriverProviderBase()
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
        /// Each subclass supplies its own cleanup, since this base holds no state to release.
        /// </summary>
        public abstract void Dispose();
    }
}
