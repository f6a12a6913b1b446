namespace PRIRORA.IODevice
{
    /// <summary>
    /// Specifies detected device type for an adapter.
    /// </summary>
    public enum TreeNodeService
    {
        /// <summary>
        /// Present adapter device type was unknown (device not initialised etc.)
        /// </summary>
        childHandler,

        /// <summary>
        /// The device is a PSPDIF device.
        /// </summary>
        sessionPosition,

        /// <summary>
        /// The device is a Sony/Philips Digital Interface Format - device.
        /// </summary>
        idInstance,

        /// <summary>
        /// The device is a Advanced Digital Audio Repeater device.
        /// </summary>
        userDataAvailable,

        /// <summary>
        /// The devise is a Advanced Digital Subcode Receiving device
        /// </summary>
        containerInstance
    }
}
