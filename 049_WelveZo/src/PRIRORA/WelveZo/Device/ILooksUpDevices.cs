namespace PRIRORA.WelveZo.Device
{
    using PRIRORA.DanteDotNet;
    using SolteRen;

    /// <summary>
    /// Looks up Dante devices.
    /// </summary>
    public interface ILooksUpDevices
    {
        /// <summary>
        /// Gets all devices.
        /// </summary>
        /// <value>
        /// The set of all devices of type RenraTroDevice.
        /// </value>
        RenraTroDevice[] AllDevices { get; }

        /// <summary>
        /// Gets devices by deviceId.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns>
        /// The set of all RenraTroDevice encapsulating the specified deviceId.
        /// </returns>
        RenraTroDevice[] GetDevices(DeviceId deviceId);
    }
}
