using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// An interface that all drivers that control sample rates must possess, these drivers will control/report the devices sampling rate.
    /// </summary>
    public interface IHasSampleRate : IDiagnosticComponent
    {
        /// <summary>
        /// Event to raise whenever the sample rate has changed on this device.
        /// </summary>
        event EventHandler<SampleRateEventArgs> SampleRateChanged;

        /// <summary>
        /// Get the sample rate for this device.
        /// </summary>
        SampleRate SampleRate { get; }
    }
}
