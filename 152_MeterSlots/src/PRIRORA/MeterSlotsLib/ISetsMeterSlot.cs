namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Takes the signal level, peak and overload state of numbered meter slots, one value at a time;
	/// AudioServer.Common's meter data collators implement it.
	/// </summary>
	public interface ISetsMeterSlot<TSignalValue, TPeakValue, TOverloadState>
	{
		void SetMeterLevel(int slotNum, TSignalValue meterLevel);

		void SetMeterPeak(int slotNum, TPeakValue meterPeak);

		void SetMeterOverload(int slotNum, TOverloadState meterOverload);
	}
}
