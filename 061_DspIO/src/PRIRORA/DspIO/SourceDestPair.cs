namespace PRIRORA.DspIO
{
    using System;

    /// <summary>
    ///     A generic container pairing up two ports (usually one of each subtype).
    /// </summary>
    public sealed class SourceDestPair : IEquatable<SourceDestPair>
    {
        private readonly IDspSource source;
        private readonly IDspDest dest;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SourceDestPair" /> class.
        /// </summary>
        /// <param name="source">Source port.</param>
        /// <param name="dest">Destination port.</param>
        public SourceDestPair(IDspSource source, IDspDest dest)
        {
            this.source = source;
            this.dest = dest;
        }

        /// <summary>
        ///     Gets a reference to the source port.
        /// </summary>
        public IDspSource Source
        {
            get
            {
                return this.source;
            }
        }

        /// <summary>
        ///     Gets a reference to the destination port.
        /// </summary>
        public IDspDest Dest
        {
            get
            {
                return this.dest;
            }
        }

        /// <summary>
        /// Equality compares the source and destination, and uses reference equality only as a
        /// shortcut.
        /// </summary>
        public bool Equals(SourceDestPair other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static Equals handles null members, so two pairs that both have null parts are
            // equal.
            return Equals(this.source, other.source) && Equals(this.dest, other.dest);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Because the class is sealed, an is check is enough; no subclass can break symmetry.
            return obj is SourceDestPair && this.Equals((SourceDestPair)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The multiplier 397 mixes the two hashes, so that (a, b) and (b, a) usually hash
                // differently. unchecked lets the product wrap instead of throwing on overflow.
                return ((this.source != null ? this.source.GetHashCode() : 0) * 397) ^ (this.dest != null ? this.dest.GetHashCode() : 0);
            }
        }
    }
}
