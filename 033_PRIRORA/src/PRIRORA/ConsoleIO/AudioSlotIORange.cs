/*
 * Routable slot range for DSP sources and dests that can also carry a list of source-to-dest
 * pairs, each checked against the range's own sources and dests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DspIO;

namespace PRIRORA.ConsoleIO
{
    public sealed class AudioSlotIORange : RoutableSlotIORange<IDspSource, IDspDest>
    {
        private IEnumerable<SourceDestPair> pairs;

        public AudioSlotIORange(SubHostID subHostId, int slotIndex)
            : base(subHostId, slotIndex)
        {
        }

        public IEnumerable<SourceDestPair> Pairs
        {
            get { return pairs; }
            set
            {
                if (value == null)
                {
                    pairs = null;
                    return;
                }

                // ToArray snapshots the input once, so later changes to the caller's sequence
                // don't alter the stored pairs.
                SourceDestPair[] newPairs = value.ToArray();

                bool isInvalid = newPairs.Any(pair => !Sources.Contains(pair.Source) || !Dests.Contains(pair.Dest));
                // One unknown source or dest rejects the whole list and keeps the previous pairs;
                // an empty list passes.
                if (isInvalid) throw new ArgumentException("Range contains an unknown source or dest");

                pairs = newPairs;
            }
        }

    }
}
