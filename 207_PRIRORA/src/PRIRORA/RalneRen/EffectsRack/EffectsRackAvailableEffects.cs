using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.EffectsRack
{
    /// <summary>
    /// The effects that the rack's available blocks allow for a slot of a given number of legs (written from its
    /// caller, 253's FxListDisplayViewModel).
    /// </summary>
    public static class EffectsRackAvailableEffects
    {
        /// <summary>
        /// One entry per effect type that can take numLegs legs: the type, whether the blocks, slots, legs and DSP
        /// left allow it now, and the number of blocks the slot needs. A type whose format constraint rules out a
        /// formatted (or unformatted) slot, or whose block sizes and blocks per slot cannot split numLegs evenly,
        /// is not listed.
        /// </summary>
        public static IEnumerable<Tuple<EffectsRackType, EffectStatus, int>> GetEffects(AvailableEffectsRackBlocksValueEventArgs available, int numLegs, bool isFormatted)
        {
            var effects = new List<Tuple<EffectsRackType, EffectStatus, int>>();
            if (available == null || available.TypeDataList == null || numLegs <= 0)
            {
                return effects;
            }

            foreach (var typeData in available.TypeDataList)
            {
                if ((typeData.FormatConstraint == EffectTypeFormatConstraint.Formatted && !isFormatted) ||
                    (typeData.FormatConstraint == EffectTypeFormatConstraint.Unformatted && isFormatted))
                {
                    continue;
                }

                var numBlocks = GetNumBlocks(typeData, numLegs);
                if (numBlocks == 0)
                {
                    continue;
                }

                var status = IsAvailable(available, typeData, numLegs, numBlocks) ? EffectStatus.Available : EffectStatus.NotAvailable;
                effects.Add(Tuple.Create(typeData.EffectsRackType, status, numBlocks));
            }

            return effects;
        }

        /// <summary>
        /// The fewest blocks (at least the type's blocks per slot) that split numLegs evenly into blocks of the
        /// type's size; 0 when none does within the type's most blocks per slot.
        /// </summary>
        private static int GetNumBlocks(AvailableEffectsRackBlocksValueEventArgs.TypeData typeData, int numLegs)
        {
            var maxBlocks = typeData.MaxBlocksPerSlot.HasValue ? Math.Min(typeData.MaxBlocksPerSlot.Value, numLegs) : numLegs;
            for (var numBlocks = Math.Max(1, typeData.MinBlocksPerSlot); numBlocks <= maxBlocks; numBlocks++)
            {
                if (numLegs % numBlocks != 0)
                {
                    continue;
                }

                var legsPerBlock = numLegs / numBlocks;
                if (legsPerBlock >= typeData.MinBlockSize && legsPerBlock <= typeData.MaxBlockSize)
                {
                    return numBlocks;
                }
            }

            return 0;
        }

        /// <summary>
        /// A free slot, the type's blocks and the legs left must hold the slot; blocks beyond the spare ones of
        /// the type's DSP batches take new batches, which need a DSP slot, the type's DSP blocks, the DSP legs and
        /// the DSP left.
        /// </summary>
        private static bool IsAvailable(AvailableEffectsRackBlocksValueEventArgs available, AvailableEffectsRackBlocksValueEventArgs.TypeData typeData, int numLegs, int numBlocks)
        {
            if (available.InUseAvailableSlots <= 0 || numBlocks > typeData.NumInUseBlocksAvailable || numLegs > available.TotalInUseAvailableLegs)
            {
                return false;
            }

            var newDspBlocks = numBlocks - typeData.NumDspBatchSpareBlocks;
            if (newDspBlocks <= 0)
            {
                return true;
            }

            var batchSize = Math.Max(1, typeData.DspBatchSize);
            var numBatches = (newDspBlocks + batchSize - 1) / batchSize;
            return available.DspAvailableSlots > 0 &&
                   newDspBlocks <= typeData.NumDspBlocksAvailable &&
                   numLegs <= available.TotalDspAvailableLegs &&
                   numBatches * batchSize * typeData.BlockDspUsage <= available.TotalAvailableDsp;
        }
    }
}
