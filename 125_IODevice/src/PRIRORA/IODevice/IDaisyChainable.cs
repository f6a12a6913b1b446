using PRIRORA.IODevice.Behaviours;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Interface for hosts which indicate their device drivers can be daisy chained.
    /// </summary>
    /// <remarks>
    /// The DaisyChaining behaviour must also be implemented, which in turn makes the parent iDevice
    /// daisy chainable.  This extra step allows for finer control of this behaviour on
    /// device-by-device basis on iDevices which mandate this functionality (e.g. iOS-12).
    /// </remarks>
    public interface IDaisyChainable
    {
        /// <summary>
        /// Control the daisy-chained state of this driver
        /// </summary>
        bool IsDaisyChained { get; set; }

        /// <summary>
        /// Get the <see cref="IDeviceHost.Regular"/>'s index as deduced from the network.
        /// </summary>
        /// <remarks>
        /// This value is never saved to the sandbox; and any user modifications will not be saved nor long-lived.
        /// </remarks>
        ushort IndexInChain { get; }
    }
}
