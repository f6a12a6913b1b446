using System;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// A detector inspects raw control memory and reports a device type; callers should trust
    /// detectedDeviceType only when TryDetectDevice returns true.
    /// </summary>
    public interface IDetectsDevices
    {
        /// <summary>
        /// Detect that something is here, and guess that it is the device of some type.
        /// </summary>
        /// <param name="controlMemory">The current disposition of the memory (a daisy chained memory location).
        /// This will return the whole memory. If the device starts at 256, as will the first
        /// element in the block. Be gentle.</param>
        /// <param name="offsetIntoMemory">If the memory already knows what kind of thing (word 256 onwards) has been
        /// initialized, but is unknown, what does it start at?
        /// Pass 0 for unknowns.</param>
        /// <param name="detectedDeviceType">If the detection was successful, this is the type of detected device, otherwise undefined.</param>
        /// <returns>True if a suitable device type is detected and <see cref="detectedDeviceType"/> contains valid data, false otherwise</returns>
        bool TryDetectDevice(uint[] controlMemory, uint offsetIntoMemory, ref Type detectedDeviceType);

        /// <summary>
        /// The custom device factory that, if implemented by the device detector, the
        /// controllable device creator should use to do any further device driver
        /// creation.
        /// </summary>
        ICreatesDeviceDrivers DeviceFactory { get; }
    }

}
