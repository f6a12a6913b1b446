/*
 * Holds a free and a used DSP count, and compares, hashes and prints instances by those two counts
 * alone.
 */
using System;

namespace PRIRORA.ConfigImportExport
{
    public class DspStats
    {
        public DspStats()
        {
        }

        public int FreeDspCount;
        public int UsedDspCount;

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a base instance.
            if (obj.GetType() !=this.GetType()) return false;
            return Equals((DspStats)obj);
        }
        public bool Equals(DspStats other)
        {
            if (ReferenceEquals(null, other)) return false;
            return FreeDspCount.Equals(other.FreeDspCount) && UsedDspCount.Equals(other.UsedDspCount);
        }
        public override int GetHashCode()
        {
            // Uses only the two fields that Equals compares, so equal objects hash alike; for
            // example, Free 1 and Used 2 give 1 ^ 397 ^ 2 = 398.
            return FreeDspCount ^ 397 ^ UsedDspCount;
        }

        public override string ToString()
        {
            return String.Format($"Free DSP count = {FreeDspCount} Used DSP count = {UsedDspCount}");
        }
    }
}
