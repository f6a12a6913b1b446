/*
 * One latched overload tied to a MeterEntry, readable and clearable.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib.LatchedOverloads
{
    public interface ILatchedMeterOverload
    {
        MeterEntry Entry { get; }
        bool IsOverloaded { get; }

        void ClearOverload();
    }
}
