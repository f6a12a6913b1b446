/*
 * Abstract disposable base class that implements IProvidesAudioChannelDrivers explicitly. Both
 * channel collections throw NotSupportedException when read through the interface.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    internal abstract class FormEditorEditorSerializer : IProvidesAudioChannelDrivers, IDisposable
    {
        public abstract void Dispose();

        protected FormEditorEditorSerializer()
        {
        }

        #region IProvidesAudioChannelDrivers Members
        /// <summary>
        /// Because the implementation is explicit, these properties can only be reached through an
        /// IProvidesAudioChannelDrivers reference, never through the class type.
        /// </summary>
        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels
        {
            get { throw new NotSupportedException(); }
        }

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels
        {
            get { throw new NotSupportedException(); }
        }
        #endregion
    }
}
