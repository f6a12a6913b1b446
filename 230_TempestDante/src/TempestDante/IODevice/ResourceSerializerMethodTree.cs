/*
 * Abstract base that implements IProvidesAudioChannelDrivers explicitly. Both channel sequences
 * throw NotSupportedException when read through the interface, and Dispose is left for subclasses
 * to supply.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using DeviceUnitId = System.UInt32;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    abstract class ResourceSerializerMethodTree : IProvidesAudioChannelDrivers, IDisposable
    {
        #region IProvidesAudioChannelDrivers Members

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels
        {
            get { throw new NotSupportedException(); }
        }

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
        #region IDisposable  Members

        /// <summary>
        /// Because Dispose is abstract, every concrete subclass must provide its own cleanup.
        /// </summary>
        public abstract void Dispose();

        #endregion
    }
}
