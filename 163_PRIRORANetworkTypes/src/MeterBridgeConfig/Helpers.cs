using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    public static class Helpers
    {

        /// <summary>
        /// Maps each meter bridge effects rack type to the spans it can be drawn in. The keys are
        /// the only rack types the helpers below accept. Each list is shared and returned as is, so
        /// callers must not change it.
        /// </summary>
        private static readonly Dictionary<EffectsRackType, List<SpanDisplayItem>> s_spanDisplayItemsByFxRackType = new Dictionary<EffectsRackType, List<SpanDisplayItem>>
        {
            {
                EffectsRackType.BbcPpm,
                new List<SpanDisplayItem>
                {
                    new SpanDisplayItem(2, 1)
                }
            },
            {
                EffectsRackType.FFTAnalyser,
                new List<SpanDisplayItem>
                {
                    new SpanDisplayItem(4, 2),
                    new SpanDisplayItem(8, 4),
                    new SpanDisplayItem(6, 3)
                }
            },
            {
                EffectsRackType.JellyfishPhaseScope,
                new List<SpanDisplayItem>
                {
                    new SpanDisplayItem(2, 2)
                }
            },
            {
                EffectsRackType.LissajousPhaseScope,
                new List<SpanDisplayItem>
                {
                    new SpanDisplayItem(2, 2)
                }
            },
            {
                EffectsRackType.LoudnessMeter,
                new List<SpanDisplayItem>
                {
                    new SpanDisplayItem(2, 2),
                    new SpanDisplayItem(4, 2)
                }
            },
            {
                EffectsRackType.TruePeakMeter,
                new List<SpanDisplayItem>
                {
                    new SpanDisplayItem(2, 2)
                }
            }
        };

        /// <summary>
        /// All valid effects rack types that can be mapped in the meter bridge.
        /// </summary>
        public static readonly IEnumerable<EffectsRackType> ValidEffectsRackTypesForMeterBridge = s_spanDisplayItemsByFxRackType.Keys;

        /// <summary>
        /// I.E. is this an FX rack we know about.
        /// </summary>
        /// <param name="rackType"></param>
        /// <returns></returns>
        public static bool IsValidEffectsRackType(this EffectsRackType rackType)
        {
            // This is a linear Contains over the dictionary's key collection. The result is the
            // same as ContainsKey.
            return ValidEffectsRackTypesForMeterBridge.Contains(rackType);
        }

        /// <summary>
        /// For the given FX rack type, this function will return the desired displayspan to use.
        ///
        /// SPECIAL CONDIDERATIONS! Passing in an invalid effects rack type will cause an assert and return <see cref="SpanDisplayItem.Default"/>,
        /// make sure to validate your input with the other helper to make sure it's valid for MB.
        /// </summary>
        /// <param name="rackType"></param>
        /// <returns></returns>
        public static List<SpanDisplayItem> GetDisplaySpanForEffectsRackType(EffectsRackType rackType)
        {
            // Returns the stored list itself, not a copy. Adding to or removing from it changes
            // the allowed spans for every caller.
            if (s_spanDisplayItemsByFxRackType.TryGetValue(rackType, out var spanDisplayItem))
            {
                return spanDisplayItem;
            }

            // Unknown rack types fall through to here. Besides the assert, the caller gets a fresh
            // one-item list so it always has something to lay out.
            PriroraAssert.Assert(false, "Invalid EffectsRackType");
            return new List<SpanDisplayItem> { SpanDisplayItem.Default };
        }

        public static bool HasValidEffectTypeForDisplaySpan(EffectsRackType rackType, SpanDisplayItem spanItem)
        {
            // A span only counts if it is in the rack's list. Contains uses SpanDisplayItem
            // equality, so (4, 2) matches any item built with the same numbers.
            if(s_spanDisplayItemsByFxRackType.TryGetValue(rackType, out var availableSpans))
            {
                return availableSpans.Contains(spanItem);
            }

            // An unknown rack type never fits any span.
            PriroraAssert.Assert(false, "Invalid EffectsRackType");
            return false;
        }

        /// <summary>
        /// Given a span display item, this function returns all FX rack types that can render that display.
        /// </summary>
        /// <param name="spanDisplayItem"></param>
        /// <returns></returns>
        public static IEnumerable<EffectsRackType> GetFxRackTypesCompatibleWithSpan(SpanDisplayItem spanDisplayItem) => s_spanDisplayItemsByFxRackType
                .Where(n => n.Value.Contains(spanDisplayItem))
                .Select(n => n.Key);
    }
}
