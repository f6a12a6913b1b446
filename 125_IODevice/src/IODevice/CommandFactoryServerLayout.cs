using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice {
    /// <summary>
    /// Provides sample rate management.
    /// </summary>
    public interface CommandFactoryServerLayout {
        /// <summary>
        /// Gets the current sample rate.
        /// </summary>
        /// <returns>The current sample rate.</returns>
        SampleRate SampleRate { get; }

        /// <summary>
        /// Occurs at the end of a sample rate change.
        /// </summary>
        event EventHandler<EnumValueEventArgs<SampleRate>> SampleRateChanged;
    }
}
