namespace PRIRORA.TempestDante.IODevice.Control
{
    /// <summary>
    /// Indicates that a device parameter is able to be communicated with via the SPI bus over UART
    /// through a registered serial connection host. 
    /// </summary>
    public interface ISerialDeviceParameter
    {
        /// <summary>
        /// A host must be registered here before TryRefreshValueFromHost can reach the serial port.
        /// </summary>
        void RegisterSerialConnectionHost(IHostsSerialConnection serialConnectionHost);

        /// <summary>
        /// Attempts to update the hardware value of the parameter
        /// to a value obtained from the serial port. 
        /// </summary>
        /// <returns>
        /// <c>true</c> if the update process has begun, otherwise, <c>false</c>. 
        /// </returns>
        bool TryRefreshValueFromHost();
    }
}
