using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Provides access to all or just the mapped DanteDeviceIOs owned by the specified parent.
    /// </summary>
    public class DefaultAudioChannelDriversProvider : IProvidesAudioChannelDrivers, IDisposable
    {
        private DeviceIOCollection _audioDeviceIOs;
        private Func<DeviceIOCollection, IEnumerable<DanteDeviceIO>> _selectAudioChannelDrivers;

        /// <summary>
        /// Initializes a new instance of the DefaultAudioChannelDriversProvider class.
        /// </summary>
        /// <param name="driver">The DanteDeviceDriver containing the audio DeviceIOs.</param>
        /// <param name="selectAudioChannelDrivers">Allows customization of <see cref="AllChannels"/> DeviceIO channel selection.</param>
        public DefaultAudioChannelDriversProvider(DanteDeviceDriver driver, Func<DeviceIOCollection, IEnumerable<DanteDeviceIO>> selectAudioChannelDrivers)
        {
            // A driver with no audio subhost gives null, and both properties then return an empty
            // sequence.
            _audioDeviceIOs = driver.GetDeviceIOCollection(SubHostId.Audio);
            _selectAudioChannelDrivers = selectAudioChannelDrivers;
        }

        /// <inheritdoc />
        public IEnumerable<DanteDeviceIO> AllChannels => _audioDeviceIOs != null ? _selectAudioChannelDrivers(_audioDeviceIOs) : Enumerable.Empty<DanteDeviceIO>();

        /// <inheritdoc />
        public IEnumerable<DanteDeviceIO> RoutingMappedChannels => _audioDeviceIOs != null ? _selectAudioChannelDrivers(_audioDeviceIOs) : Enumerable.Empty<DanteDeviceIO>();

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes of managed and unmanaged resources.
        /// </summary>
        /// <param name="canDisposeManagedResources"></param>
        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            // Disposing drops the references; afterwards both properties return empty sequences.
            if (canDisposeManagedResources)
            {
                _audioDeviceIOs = null;
                _selectAudioChannelDrivers = null;
            }
        }
    }
}
