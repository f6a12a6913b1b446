/*
 * Passes each metering client's transmit and receive levels into one shared meter slot cache, and
 * tells the registered handlers when a level carries the overload flag. A single lazily created
 * instance owns the cache, so ResetLatchedOverload clears latches that UpdateMeters set. Levels
 * are paired by position with the client's slot numbers, transmit selection first, and pairs whose
 * slot number is zero are skipped.
 */
using System.Collections.Generic;
using System.Linq;

using SolteRen.ConMon;

using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Metering
{
	/// <summary>
	/// Routes Dante meter level data to the mixer meter slots.
	/// </summary>
	public sealed class SlotUpdater
	{
		/// <summary>
		/// Every cache write and latch reset uses this one source id, so both act on the same
		/// entries.
		/// </summary>
		const short source = 0;

		static readonly System.Lazy<SlotUpdater> instance = new System.Lazy<SlotUpdater>(() => new SlotUpdater());
		public static SlotUpdater Instance => instance.Value;

		readonly MeteringPack meterSlots = new MeteringPack();

		SlotUpdater() { }

		static IEnumerable<MeterValue> SelectMeterValues(MeteringClient client, IEnumerable<MeterValue> txValues, IEnumerable<MeterValue> rxValues)
		{
			var channels = client.ChannelRanges;
			return channels.TxChannels.SelectRange(txValues).Concat(channels.RxChannels.SelectRange(rxValues));
		}

		internal void UpdateMeters(MeteringClient client, MeterValue[] txValues, MeterValue[] rxValues)
		{
			var numbers = client.SlotRange.Numbers;

			if (numbers == null)
				return;

			// Zip stops at the shorter sequence. For example, levels {a, b, c} with slots {5, 0,
			// 6} write a to slot 5 and c to slot 6, and b is dropped.
			var query = SelectMeterValues(client, txValues, rxValues).Zip(numbers, (b, c) => new { meterValue = b, slotNumber = c }).Where(s => s.slotNumber != 0);

			foreach (var data in query)
			{
				// start by updating the meter values
				this.meterSlots.Cache.UpdateMeter(
					(short)source,
					data.slotNumber,
					data.meterValue.ValueDecibels,
					null,
					data.meterValue.OverloadFlag,
					PRIRORA.UtilsLib.Singleton<PRIRORA.MeterSlotsLib.MeterSettings>.Instance.PeakHoldDuration,
					PRIRORA.UtilsLib.Singleton<PRIRORA.MeterSlotsLib.MeterSettings>.Instance.OverloadHoldDuration);

				if (data.meterValue.OverloadFlag)
				{
					NotifyOverload(data.slotNumber);
				}
			}
		}

		void NotifyOverload(int slotNumber)
		{
			var handlers = SignalOverloadListenerRegistry.Instance.GetHandlers(slotNumber);
			// A null result means no handler is registered for this slot.
			if (handlers != null)
			{
				foreach (var overloadHandler in handlers)
				{
					overloadHandler.HandleOverload();
				}
			}
		}

		public bool ResetLatchedOverload(int slotNumber)
		{
			return this.meterSlots.Cache.ResetLatchedOverload(((short)source), slotNumber);
		}
	}
}
