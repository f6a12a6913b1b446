/*
 * Maps each LED status to the shared, interned LED event with no colours set, so callers get the
 * same instance every time for a given status.
 */
using System;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Extensions for the <see cref="LedStatus"/> enum
    /// </summary>
    public static class LedStatusExtensions
    {
        /// <summary>
        /// Returns the associated <see cref="LedValueEventArgs"/> for the given <see cref="LedStatus"/> instance.
        /// </summary>
        public static LedValueEventArgs ToLedValueEventArgs(this LedStatus ledStatus)
        {
            switch (ledStatus)
            {
                // NotSet has no shared instance and is rejected with an ArgumentException naming
                // the parameter.
                case LedStatus.NotSet:
                    throw new ArgumentException($"Can not construct {typeof(LedValueEventArgs)} from {ledStatus}", nameof(ledStatus));
                case LedStatus.Off:
                    // Returns the static instance itself, so callers must treat the result as
                    // shared.
                    return LedValueEventArgs.Off;
                case LedStatus.On:
                    return LedValueEventArgs.On;
                case LedStatus.Flash:
                    return LedValueEventArgs.Flash;
                case LedStatus.FastFlash:
                    return LedValueEventArgs.FastFlash;
                case LedStatus.Dim:
                    return LedValueEventArgs.Dim;
                case LedStatus.Pulse:
                    return LedValueEventArgs.Pulse;
                case LedStatus.FastPulse:
                    return LedValueEventArgs.FastPulse;
                // Any value outside the named cases, such as an integer cast to LedStatus, also
                // throws ArgumentException.
                default:
                    throw new ArgumentException($"Undefined {typeof(LedStatus)}", nameof(ledStatus));
            }
        }
    }
}
