/*
 * Turns meter entries in lit-segment form into a signal segment count, a peak segment count and an
 * overload flag. Refresh calls ProcessMeterSlots, which folds all entries by maximum and by OR.
 * Refresh copies the results even when the return value reports a bad entry, so a null MeterInfo
 * shows 0, 0 and no overload.
 */
using System;
using System.Linq;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
	public class MeteredDawControlSignalLevel
	{
		int signalSegment;
		int peakSegment;
		bool isOverloaded;
		SingleMeterBarInfo meterInfo;

		public MeteredDawControlSignalLevel()
		{
			this.SignalSegment = 0;
			this.PeakSegment = 0;
			this.IsOverloaded = false;
		}

		public int SignalSegment
		{
			get => signalSegment;
			private set => signalSegment = value;
		}

		public int PeakSegment
		{
			get => peakSegment;
			private set => peakSegment = value;
		}

		public bool IsOverloaded
		{
			get => isOverloaded;
			private set => isOverloaded = value;
		}

		public SingleMeterBarInfo MeterInfo
		{
			get => meterInfo;
			set => meterInfo = value;
		}

        const int noSegmentsLit = 0;
        const int signalValueDefault = noSegmentsLit;
        const int peakValueDefault = noSegmentsLit;
        const bool signalOverloadDefault = false;
		
        public void Refresh()
		{
			int signal, peak;
			bool overload;
			this.ProcessMeterSlots(out signal, out peak, out overload);
			this.SignalSegment = signal;
			this.PeakSegment = peak;
			this.IsOverloaded = overload;
		}

		private bool ProcessMeterSlots(out int signalValue, out int peakValue, out bool overload)
		{
			// Counts start at zero, so negative segment values never show, and a null MeterInfo or
			// an empty entry list gives 0, 0 and false.
			int signal = signalValueDefault;
			int peak = peakValueDefault;
			bool ol = signalOverloadDefault;
			bool allMeterEntriesOk = true;

			var cheapMeterInfo = this.MeterInfo;
			if (cheapMeterInfo == null)
			{
				allMeterEntriesOk = false;
			}
			else
			{
				foreach (var meterEntry in cheapMeterInfo.MeterEntries)
				{
                    // An entry in any other format raises an assertion and is skipped without
                    // affecting the counts.
                    if (MeterSlots.GetSignalFormat(meterEntry) != SignalFormat.NumberOfLitSegments)
                    {
                        PriroraAssert.Assert(false, $"MeteredDawControlSignalLevel.ProcessMeterSlots given unsupported meter signal format {MeterSlots.GetSignalFormat(meterEntry)}");
                        allMeterEntriesOk = false;
                        continue;
                    }

                    var professionalMeterValue = MeterSlots.GetRawPeakOverloadValue(meterEntry);
					if (professionalMeterValue.HasValue)
					{
						var rawMeterValue = professionalMeterValue.Value.Level;
						var rawPeakValue = professionalMeterValue.Value.Peak;
						var isOverload = professionalMeterValue.Value.IsOverload;

						if (!Double.IsNaN(rawMeterValue))
						{
							try
							{
								// Convert.ToInt32 rounds to nearest with ties to even, so 2.5
								// gives 2 and 3.5 gives 4. It throws OverflowException outside the
								// int range or for a NaN peak; if only the peak throws, the signal
								// has already been raised.
								signal = Math.Max(signal, Convert.ToInt32(rawMeterValue));
								peak = Math.Max(peak, Convert.ToInt32(rawPeakValue));
							}
							catch (System.OverflowException)
							{
								allMeterEntriesOk = false;
								PriroraAssert.Assert(false, $"MeteredDawControlSignalLevel.ProcessMeterSlots: OverflowException processing {professionalMeterValue}");
							}

							// Overload is taken only from entries whose level is not NaN, even
							// when the conversion above failed.
							ol |= isOverload;
						}
						else
						{
							allMeterEntriesOk = false;
						}
					}
					else
					{
						allMeterEntriesOk = false;
					}
				}
			}
			signalValue = signal;
			peakValue = peak;
			overload = ol;
			return allMeterEntriesOk;
		}
	}
}
