/*
 * Immutable pair of a source and a destination with value equality, so two pairs holding the same
 * two objects compare equal and hash alike, which lets them serve as keys or set members.
 */
namespace DspIO
{
    using System;

    public sealed class MemoryStream : IEquatable<MemoryStream>
    {
        private readonly TreeNodeQueue source;
        private readonly CommandDictionary dest;

        public MemoryStream(TreeNodeQueue source, CommandDictionary dest)
        {
            this.source = source;
            this.dest = dest;
        }

        public TreeNodeQueue ReduceSelection
        {
            get
            {
                return source;
            }
        }

        public CommandDictionary PublishClient
        {
            get
            {
                return dest;
            }
        }

        /// <summary>
        /// Either member may be null: the static object.Equals treats two nulls as equal and a null
        /// against a non-null as unequal.
        /// </summary>
        public bool Equals(MemoryStream other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(source, other.source) && Equals(dest, other.dest);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Only another MemoryStream can be equal; an object of any other type gives false.
            return obj is MemoryStream && Equals((MemoryStream)obj);
        }

        public override int GetHashCode()
        {
            // A null member hashes as zero, as Equals tolerates nulls. 397 is an odd
            // prime multiplier that spreads the two hashes.
            return ((source != null ? source.GetHashCode() : 0) * 397) ^ (dest != null ? dest.GetHashCode() : 0);
        }
    }
}
