/*
 * Event data carrying the latched overload behind an activation; the constructor stores whatever
 * it is given, null included, and the property returns it read-only.
 */
using System;

namespace PRIRORA.MeterSlotsLib.LatchedOverloads
{
    public class LatchedMeterOverloadEventArgs : EventArgs
    {
        private readonly ILatchedMeterOverload _overload;

        public LatchedMeterOverloadEventArgs(ILatchedMeterOverload overload)
        {
            _overload = overload;
        }

        public ILatchedMeterOverload Overload => _overload;
    }
}
