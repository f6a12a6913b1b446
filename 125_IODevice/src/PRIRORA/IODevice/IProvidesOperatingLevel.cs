using System;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Interface to indicate that this type of driver is able to record a device's output
    /// level; e.g. a microphone's
    /// </summary>
    public interface IProvidesOperatingLevel
    {
        /// <summary>
        /// Current floating point value representing signal level
        /// </summary>
        double Value { get; }

        /// <summary>
        /// Event to indicate that a change has occurred to the signal level
        /// </summary>
        event EventHandler ValueChanged;
    }
}
