/*
 * Collects the fragment bodies of one multi-part message, keyed by fragment index, until all the
 * expected fragments are present. Bodies returns them sorted by index for joining.
 */
using System.Linq;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    class MultiPartMessage
    {
        private readonly uint multiPartId;
        private readonly uint multiPartTotal;
        private readonly Dictionary<uint, IEnumerable<byte>> bodies = new Dictionary<uint, IEnumerable<byte>>();

        internal MultiPartMessage(uint multiPartId, uint multiPartTotal)
        {
            this.multiPartId = multiPartId;
            this.multiPartTotal = multiPartTotal;
        }

        internal uint MultiPartId
        {
            get { return this.multiPartId; }
        }

        internal IEnumerable<byte>[] Bodies
        {
            // Sorting by key restores fragment order whatever order they arrived in.
            get { return this.bodies.OrderBy(entry => entry.Key).Select(entry => entry.Value).ToArray(); }
        }

        internal bool IsComplete
        {

            // AddBody only stores distinct indexes below the total, so a count equal to the total
            // means every index from 0 to total-1 is present.
            get { return (uint)this.bodies.Count == this.multiPartTotal; }
        }

        internal void AddBody(uint multiPartIndex, IEnumerable<byte> body)
        {
            // Out-of-range indexes, null bodies and repeats of an index already stored are dropped
            // silently, and the first body for an index is kept.
            if (multiPartIndex < this.multiPartTotal && body != null && !this.bodies.ContainsKey(multiPartIndex))
            {
                this.bodies.Add(multiPartIndex, body);
            }
        }
    }
}
