/*
 * Reads stored meter data per MeterEntry: raw value, raw plus peak as an array, an optional raw,
 * peak and overload slot, or overload alone, with the store's format and domain.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{
    public interface IStoresMeterValues
    {
        SignalFormat SignalFormat { get; }
        MeterDomain Domain { get; }

        double GetRawMeterValue(MeterEntry meterEntry);

        double[] GetRawAndPeakMeterValue(MeterEntry meterEntry);

        MeterValuesCache.MeterSlotContents? GetRawPeakOverloadValue(MeterEntry meterEntry);

        bool GetMeterOverload(MeterEntry meterEntry);
    }
}
