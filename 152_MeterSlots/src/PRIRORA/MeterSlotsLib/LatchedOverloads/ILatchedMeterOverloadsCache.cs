/*
 * Raises an event when an overload latches and accepts notice that overloads were cleared.
 */
using System;

namespace PRIRORA.MeterSlotsLib.LatchedOverloads
{
    public interface ILatchedMeterOverloadsCache
    {
        event EventHandler<LatchedMeterOverloadEventArgs> OverloadActivated;

        void MeterOverloadsCleared();
    }
}
