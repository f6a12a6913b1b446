using System;

namespace PRIRORA.OscControl
{
    /// <inheritdoc />
    /// <summary>
    ///     Event args for events that need to attach a broadcast parameter ID.
    ///     Considered for deprecation - no capability for linked params.
    /// </summary>
    public class OscParameterIdEventArgs : EventArgs
    {
        /// <summary>
        /// Carries only the parameter ID, with nothing to describe linked parameters.
        /// </summary>
        public OscParameterIdEventArgs(DeviceParameterId deviceParameterId)
        {
            DeviceParameterId = deviceParameterId;
        }

        public DeviceParameterId DeviceParameterId { get; }
    }
}
