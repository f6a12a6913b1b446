/*
 * Defines a logarithmic frequency knob whose values are limited to slots taken from
 * StoreLoader.childFontAndcurrentKeywords. The static constructor keeps the entries from 20 to
 * 20000 along with their positions in that list, and it picks the slot nearest 1000 as the
 * default. RestrictValue snaps each real request to the nearest slot frequency. UpdateHardware
 * maps that frequency back to its list position and shows it through a read-only SlotIndex
 * assigner registered with the owner.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class NetworkScope : RealGenericFunction
    {
        /// <summary>
        /// Pairs a kept frequency with its position in the source list. Skipped entries leave gaps,
        /// so these positions need not be contiguous.
        /// </summary>
        private struct FreqSlot
        {
            public int SlotIndex { get; set; }

            public double Freq { get; set; }
        }

        private static readonly string[] legends =
        {
            "Freq",
            "User Frequency",
        };

        /// <summary>
        /// This is assigned at the end of the static constructor instead of inline because it
        /// depends on the slots gathered there.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue;

        private const double MinFreq = 20;

        private const double MaxFreq = 20000;

        private const double DefaultFreq = 1000;

        private static readonly List<FreqSlot> slots =
            new List<FreqSlot>();

        /// <summary>
        /// For example, the source values [10, 100, 25000, 1000] give the slots (1, 100) and (3,
        /// 1000), and the default becomes 1000. If no value is in range, slots[0] in
        /// FindNearestFreq throws and the type cannot initialise.
        /// </summary>
        static NetworkScope()
        {
            for (var i = 0; i < StoreLoader.childFontAndcurrentKeywords.Count; i++)
            {
                if (StoreLoader.childFontAndcurrentKeywords[i] >= MinFreq
                    && StoreLoader.childFontAndcurrentKeywords[i] <= MaxFreq)
                {
                    slots.Add(
                        new FreqSlot
                        {
                            SlotIndex = i,
                            Freq =
                                StoreLoader.childFontAndcurrentKeywords
                                    [i],
                        });
                }
            }

            defaultValue = new RealValueEventArgs(FindNearestFreq(DefaultFreq));
        }

        private readonly RealAssignerFunction
            slotIndexFunction;

        /// <summary>
        /// The range runs from the first kept slot to the last in list order. These are the lowest
        /// and highest frequencies only if the source list is ascending.
        /// </summary>
        public NetworkScope(
            string name,
            AssignerRegularity regularity,
            int stripIndex,
            int controlIndex,
            StoreLoader owner)
            : base(
                defaultValue,
                slots.First().Freq,
                slots.Last().Freq,
                double.NaN,
                double.NaN,
                false)
        {
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    name,
                    regularity,
                    stripIndex,
                    controlIndex,
                    DisplayAs.RisingFullIntegerQuarterCircleBalance,
                    legends,
                    this,
                    false,
                    ScaleType.Logarithmic),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));

            StoreLoader storeLoader = owner;
            // The companion function shows the slot index as an integer. It starts at the default
            // frequency's index and is bounded by the first and last slot indices, and it is
            // registered through StoreAssignerFunction instead of SetFunctions.
            this.slotIndexFunction =
                new ReadonlyRealAssignerFunction(
                    name + ".SlotIndex",
                    regularity,
                    stripIndex,
                    controlIndex,
                    DisplayAs.Integer,
                    GetSlotIndex(defaultValue.RealValue),
                    slots.First()
                        .SlotIndex,
                    slots.Last()
                        .SlotIndex);
            storeLoader.StoreAssignerFunction(
                this.slotIndexFunction);
        }

        /// <summary>
        /// Matches frequencies by exact equality and returns -1 when no slot has the given
        /// frequency.
        /// </summary>
        private static int GetSlotIndex(double freq)
        {
            foreach (var slot in slots)
            {
                if (slot.Freq.Equals(freq))
                {
                    return slot.SlotIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Scans the slots for the smallest absolute distance. The strict comparison keeps the
        /// earlier slot on a tie, so with slots 900 and 1100 a request of 1000 gives 900.
        /// </summary>
        private static double FindNearestFreq(double freq)
        {
            var smallestDistance = double.MaxValue;
            var nearestFreq = slots[0]
                .Freq;

            foreach (var slot in slots)
            {
                double distance = Math.Abs(slot.Freq - freq);

                if (distance < smallestDistance)
                {
                    smallestDistance = distance;
                    nearestFreq = slot.Freq;
                }
            }

            return nearestFreq;
        }

        /// <summary>
        /// The base restriction runs first, then a real result is replaced by the nearest slot
        /// frequency; with slots 100 and 1000, a request of 600 becomes 1000. Non-real results pass
        /// through unchanged.
        /// </summary>
        protected override ValueEventArgs RestrictValue(
            ValueEventArgs requestedVal)
        {
            ValueEventArgs result =
                base.RestrictValue(requestedVal);

            var node = result as RealValueEventArgs;
            if (node != null)
            {
                double nodeQuery = FindNearestFreq(
                    node.RealValue);

                return new RealValueEventArgs(nodeQuery);
            }

            return result;
        }

        /// <summary>
        /// Restricted values are exact slot frequencies, so this lookup normally succeeds. On -1 it
        /// logs an error and sends nothing to displays.
        /// </summary>
        protected override void UpdateHardware()
        {
            int slotIndex = GetSlotIndex(
                this.CurrentRealValue.RealValue);

            if (slotIndex == -1)
            {
                StoreLoader.queryHeader.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "No slot index found for freq {0}",
                    this.CurrentRealValue.RealValue);

                return;
            }

            this.slotIndexFunction.SendToDisplays(
                new RealValueEventArgs(slotIndex));
        }
    }
}
