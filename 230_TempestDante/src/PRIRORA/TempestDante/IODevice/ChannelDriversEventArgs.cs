/*
 * Event data that carries an array of DanteDeviceIO channel drivers to handlers; the array is
 * stored and returned as given.
 */
using System;

namespace PRIRORA.TempestDante.IODevice
{
    public sealed class ChannelDriversEventArgs : EventArgs
    {
        private readonly DanteDeviceIO[] channelDrivers;

        public ChannelDriversEventArgs(DanteDeviceIO[] channelDrivers)
        {
            this.channelDrivers = channelDrivers;
        }

        public DanteDeviceIO[] ChannelDrivers
        {
            get { return channelDrivers; }
        }
    }
}
