/*
 * Keeps a fixed table from each meter-bridge effects rack type to the span display items it may
 * use, and answers lookups against it in both directions. The rack types counted as valid are
 * exactly the table's keys, so adding an entry both enables a type and sets its spans. A lookup of
 * a type not in the table goes through PriroraAssert.Assert before returning a fallback value.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    public static class Helpers
    {
        public static bool IsValidEffectsRackType(this EffectsRackType rackType)
        {
            return ValidEffectsRackTypesForMeterBridge.Contains(rackType);
        }

        public static List<SpanDisplayItem> GetDisplaySpanForEffectsRackType(EffectsRackType rackType)
        {
            // On a hit this returns the stored list itself, not a copy, so a caller that changes
            // it changes the table for every later lookup. If Assert returns on a miss, the caller
            // gets a one-item list holding SpanDisplayItem.Default.
            if (!s_spanDisplayItemsByFxRackType.TryGetValue(rackType, out var spanDisplayItems))
            {
                PriroraAssert.Assert(false, "Invalid EffectsRackType");
            }
            else
            {
                return spanDisplayItems;
            }

            return new List<SpanDisplayItem> { SpanDisplayItem.Default };
        }

        public static bool HasValidEffectTypeForDisplaySpan(EffectsRackType rackType, SpanDisplayItem spanItem)
        {
            if (!s_spanDisplayItemsByFxRackType.TryGetValue(rackType, out var spanDisplayItems))
            {
                PriroraAssert.Assert(false, "Invalid EffectsRackType");
            }
            else
            {
                return spanDisplayItems.Contains(spanItem);
            }

            // Reached only on a miss once Assert has returned, so an unknown rack type reports no
            // valid span.
            return false;
        }

        public static IEnumerable<EffectsRackType> GetFxRackTypesCompatibleWithSpan(SpanDisplayItem spanDisplayItem)
        {
            // This is evaluated lazily on each enumeration and matched with List.Contains, which
            // uses SpanDisplayItem's equality. For example, SpanDisplayItem(2, 2) yields
            // JellyfishPhaseScope, LissajousPhaseScope, LoudnessMeter and TruePeakMeter.
            return s_spanDisplayItemsByFxRackType.Where(n => n.Value.Contains(spanDisplayItem)).Select(n => n.Key);
        }

        /// <summary>
        /// Static field initializers run in text order, so this table must stay declared above
        /// ValidEffectsRackTypesForMeterBridge, whose initializer reads its Keys. That Keys view is
        /// live and follows the dictionary's contents.
        /// </summary>
        private static readonly Dictionary<EffectsRackType, List<SpanDisplayItem>> s_spanDisplayItemsByFxRackType =
            new Dictionary<EffectsRackType, List<SpanDisplayItem>>
            {
                {
                    EffectsRackType.BbcPpm, new List<SpanDisplayItem>
                    {
                        new SpanDisplayItem(2, 1)
                    }
                },
                {
                    EffectsRackType.FFTAnalyser, new List<SpanDisplayItem>
                    {
                        new SpanDisplayItem(4, 2),
                        new SpanDisplayItem(8, 4),
                        new SpanDisplayItem(6, 3)
                    }
                },
                {
                    EffectsRackType.JellyfishPhaseScope, new List<SpanDisplayItem>
                    {
                        new SpanDisplayItem(2, 2)
                    }
                },
                {
                    EffectsRackType.LissajousPhaseScope, new List<SpanDisplayItem>
                    {
                        new SpanDisplayItem(2, 2)
                    }
                },
                {
                    EffectsRackType.LoudnessMeter, new List<SpanDisplayItem>
                    {
                        new SpanDisplayItem(2, 2),
                        new SpanDisplayItem(4, 2)
                    }
                },
                {
                    EffectsRackType.TruePeakMeter, new List<SpanDisplayItem>
                    {
                        new SpanDisplayItem(2, 2)
                    }
                },
                {
                    EffectsRackType.BusComp, new List<SpanDisplayItem>
                    {
                        new SpanDisplayItem(2, 1),
                        new SpanDisplayItem(4, 2)
                    }
                }
            };

        // These effect rack types are currently supported by pages in MeterBridge UI.
        public static readonly IEnumerable<EffectsRackType> ValidEffectsRackTypesForMeterBridge = s_spanDisplayItemsByFxRackType.Keys;
    }
}
