using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// If device driver has been associated with a device (i.e. "browsed")
    /// Passes device driver's <see cref="Client"/> to the <see cref="DanteDeviceChannelCount"/>
    /// </summary>
    internal interface IChannelCountClientConsumer
    {
        /// <summary>
        /// Invoked when new channel count notifier becomes available
        /// </summary>
        /// <param name="client"></param>
        void OnChannelCountClientAvailable(Client client);
    }
}
