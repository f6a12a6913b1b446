using PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.OscControl.Assigner
{
    /// <summary>
    /// Represents a specific OSC implementation.
    /// </summary>
    public interface IOscProtocol
    {
        /// <summary>
        /// The device type.
        /// </summary>
        OscDeviceType DeviceType { get; }
        
        /// <summary>
        /// The default incoming port (PRIRORA device controller).
        /// </summary>
        int? DefaultIncomingPort { get; }
        
        /// <summary>
        /// The default host RX port (remote OSC device).
        /// </summary>
        int? DefaultHostRxPort { get; }
        
        /// <summary>
        /// Indicates whether the PRIRORA device controller incoming port is read-only.
        /// </summary>
        bool IncomingPortIsReadonly { get; }
        
        /// <summary>
        /// Indicates whether the remote OSC device's host RX port is read-only.
        /// </summary>
        bool HostRxPortIsReadonly { get; }
        
        /// <summary>
        /// Indicates whether the device name is read-only.
        /// </summary>
        bool DeviceNameIsReadonly { get; }
        
        /// <summary>
        /// Indicates whether the padch settings allow custom OSC addresses (used by OSCar).
        /// </summary>
        bool CustomAddressesAllowed { get; }
        
        /// <summary>
        /// Get the default device name.
        /// </summary>
        string DefaultName { get; }

        /// <summary>
        /// Get the Parameter Echo behaviour for this device type.
        /// </summary>
        ParameterEchoBehaviour ParameterEchoBehaviour { get; }

        /// <summary>
        /// Sets the default OSC addresses for the device, according to the device type.
        /// </summary>
        /// <param name="oscDeviceSettings">the OSC device settings instance.</param>
        void PreconfigureOscAddressSettings(OscDeviceSettings oscDeviceSettings);
    }

    /// <summary>
    /// Defines the Parameter Echo behaviour for each device type.
    /// </summary>
    public enum ParameterEchoBehaviour
    {
        /// <summary>
        /// Parameter echo is optional.
        /// </summary>
        Optional,
        /// <summary>
        /// Parameter echo is always enabled.
        /// </summary>
        Always,
        /// <summary>
        /// Parameter echo is always disabled.
        /// </summary>
        Never
    }
}
