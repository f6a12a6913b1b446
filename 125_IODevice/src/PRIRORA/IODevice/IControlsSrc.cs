using System;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Interface for devices whose sample rate converter can be switched in or out in the hardware.
    /// </summary>
    public interface IControlsSrc
    {
        /// <summary>
        /// The sample rate converter state last applied to the hardware, or null if none has been applied.
        /// </summary>
        bool? LastInStateAppliedToHardware { get; }

        /// <summary>
        /// Apply the sample rate converter in/out state to the hardware.
        /// </summary>
        /// <param name="srcInState">True to switch the sample rate converter in, false to switch it out.</param>
        void ApplySrcInStateToHardware( bool srcInState );

        /// <summary>
        /// Indicates that the state last applied to the hardware has changed.
        /// </summary>
        event EventHandler LastInStateAppliedToHardwareChanged;
    }
}
