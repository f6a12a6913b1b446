/*
 * Defines a frequency knob for the FFT analyser whose value is snapped to the centre frequency of
 * an analyser bin. A static constructor collects the bin centres between 20 and 20000 as tone
 * slots. RestrictValue moves each requested value onto the nearest slot. Because stored values are
 * always exact bin centres, UpdateHardware can look up the matching bin index by exact equality.
 * It then shows that index through a read-only companion function registered on the block.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

// ReSharper disable once CheckNamespace
namespace AudioServer
{
    internal class AssistantInfo : RealGenericFunction
    {
        private static readonly string[] legends = {"Freq", "User Frequency"};

        private static readonly RealValueEventArgs defaultValue;

        private const double MinFreq = 20;

        private const double MaxFreq = 20000;

        private const double DefaultFreq = 1000;

        /// <summary>
        /// The list is in FreqBinCenters order. SlotIndex is the position in FreqBinCenters, not in
        /// this list, so the first slot's index can be greater than zero.
        /// </summary>
        private static readonly List<ToneSlot> toneSlots;

        private readonly RealAssignerFunction slotIndexFunction;

        static AssistantInfo()
        {
            toneSlots = new List<ToneSlot>();
            // Bins outside 20–20000 are skipped. At least one bin centre must fall inside that
            // range, otherwise toneSlots[0] and First() fail and the type cannot be used.
            for (int i = 0; i < FftAnalyserBlock.FreqBinCenters.Count; i++)
            {
                if (FftAnalyserBlock.FreqBinCenters[i] >= MinFreq
                    && FftAnalyserBlock.FreqBinCenters[i] <= MaxFreq)
                {
                    toneSlots.Add(new ToneSlot { SlotIndex = i, Freq = FftAnalyserBlock.FreqBinCenters[i] });
                }
            }

            // The default is the bin centre closest to 1000, not 1000 itself, so FindSlotIndex can
            // match it exactly.
            defaultValue = new RealValueEventArgs(NearestFreq(DefaultFreq));
        }

        /// <summary>
        /// The knob's range runs from the lowest to the highest in-range bin centre, so base
        /// clamping never leaves the slot set.
        /// </summary>
        public AssistantInfo(string name, AssignerRegularity regularity, int regular, int subIndex,
            FftAnalyserBlock block)
            : base(defaultValue, toneSlots.First().Freq, toneSlots.Last().Freq,
                double.NaN, double.NaN, false)
        {
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, subIndex,
                             DisplayAs.DisplayAsFreq, legends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 1.0,
                             DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false,
                             false, 1.0d),
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));

            // The companion function only reports values. Its initial value is the bin index of
            // the default frequency, and its range runs from the first to the last in-range bin
            // index.
            slotIndexFunction = new ReadonlyRealAssignerFunction((name + ".SlotIndex"), regularity,
                regular, subIndex, DisplayAs.DisplayAsInt, FindSlotIndex(defaultValue.RealValue),
                toneSlots.First().SlotIndex, toneSlots.Last().SlotIndex, null);
            block.StoreAssignerFunction(slotIndexFunction);
        }

        private struct ToneSlot
        {
            public int SlotIndex { get; set; }

            public double Freq { get; set; }
        }

        /// <summary>
        /// Uses exact floating-point equality, so it finds a match only for values that came from
        /// NearestFreq. Any other value returns -1.
        /// </summary>
        private static int FindSlotIndex(double freq)
        {
            foreach (ToneSlot tone in toneSlots)
            {
                if (tone.Freq.Equals(freq))
                {
                    return tone.SlotIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Runs a linear scan that keeps the slot with the smallest absolute difference. Because
        /// the test is a strict &lt;, the earlier slot wins a tie. For example, with slots at 990
        /// and 1010, a request of 1000 returns 990.
        /// </summary>
        private static double NearestFreq(double freq)
        {
            double minDiff = double.MaxValue;
            double nearest = toneSlots[0].Freq;
            foreach (ToneSlot tone in toneSlots)
            {
                double diff = Math.Abs(tone.Freq - freq);
                if (diff < minDiff)
                {
                    minDiff = diff;
                    nearest = tone.Freq;
                }
            }

            return nearest;
        }

        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            // The base call clamps the value to the range first, then the result is snapped onto a
            // bin centre. Values that are not real numbers pass through unchanged.
            ValueEventArgs val = base.RestrictValue(requestedVal);
            if (val is RealValueEventArgs realVal)
            {
                return new RealValueEventArgs(NearestFreq(realVal.RealValue));
            }

            return val;
        }

        protected override void UpdateHardware()
        {
            int slotIndex = FindSlotIndex(CurrentRealValue.RealValue);
            // A value that is not a bin centre is logged as an error, and nothing is sent to the
            // displays.
            if (slotIndex == -1)
            {
                FftAnalyserBlock.Sd.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "No slot index found for freq {0}", CurrentRealValue.RealValue);
            }
            else
            {
                slotIndexFunction.SendToDisplays(new RealValueEventArgs(slotIndex));
            }
        }
    }
}
