using System.Collections.Generic;

namespace PRIRORA.ValdaRio
{
    /// <summary>
    /// Contract for one way of finding attached devices, with DetectionType naming it.
    /// LibraryIsPresent should be true before the other calls can reach a device.
    /// </summary>
    public interface IDetectsDevices
    {
        /// <summary>
        /// The detection type being carried out
        /// </summary>
        string DetectionType { get; }
        
        /// <summary>
        /// Can the hardware access be used
        /// </summary>
        /// <returns>true if a library is loaded and communications can be made with a device</returns>
        bool LibraryIsPresent();

        /// <summary>
        /// Get the version of the device detection hardware library
        /// </summary>
        /// <param name="libraryVersion"></param>
        /// <returns>true if device version is retrieved</returns>
        bool GetLibraryVersion(out string libraryVersion);

        /// <summary>
        /// Detect devices that uses the specific detection type
        /// </summary>
        /// <param name="devices">list of devices if successfully detected else null</param>
        /// <returns>true if devices are succcessfully detected</returns>
        bool DetectDevices(out List<PriroraDeviceCommunication> devices);

        /// <summary>
        /// Output debug information from the hardware detection library
        /// </summary>
        void WriteDiagnosticsDataToCommandLine();

        /// <summary>
        /// Reset the hardware detectino library debug information
        /// </summary>
        void ResetDiagnosticsData();
    }

    /// <summary>
    /// Hook for recording the traffic with a device, from connection open to close. The count
    /// arguments give how many bytes of the array were actually written or received, which may be
    /// fewer than its length.
    /// </summary>
    public interface ILogsCommunications
    {
        /// <summary>
        /// Called before any connection events or bytes are logged.
        /// </summary>
        void InitialiseCommsLogger();
        void DeviceConnectionOpened();
        void DeviceConnectionClosed();
        void LogTransmittedBytes(byte[] bytes, uint numBytesWritten);
        void LogReceivedBytes(byte[] bytes, uint numBytesReceived);
    }

}
