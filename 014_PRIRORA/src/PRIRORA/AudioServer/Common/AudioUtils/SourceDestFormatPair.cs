namespace PRIRORA.AudioServer.Common.AudioUtils {
    /// <summary>
    /// A pair of object of which each may or may not be null, of types Format.
    ///
    /// Primary use case is for identifying things which can be connected or could have a sidechain applied to
    /// them - e.g. by being hardware inserts, where there may be one set of input types and one set of output,
    /// and knowing one of them means you know which (if any) of the other ones you need.
    ///
    /// This is a simple immutable POD structure with Equals support.
    /// </summary>
    public class SourceDestFormatPair {  // Simple POD structure, no locking
        /// <summary>
        /// If it exists, the source format
        /// </summary>
        private readonly Format sourceFormat;

        /// <summary>
        /// If it exists, the destination format
        /// </summary>
        private readonly Format destFormat;

        /// <summary>
        /// Either format may be null, for example when only one side of a connection is known.
        /// </summary>
        public SourceDestFormatPair(Format sourceFormat, Format destFormat) {
            this.sourceFormat = sourceFormat;
            this.destFormat = destFormat;
        }

        public Format SourceFormat {
            get {
                return sourceFormat;
            }
        }

        public Format DestFormat {
            get {
                return destFormat;
            }
        }

        // Standard equals implementation
        public bool Equals(SourceDestFormatPair other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Type check stops a derived pair from equalling a base pair.
            if (other.GetType() != GetType()) return false;
            // Formats are compared by reference through their Equals, so two distinct Format
            // objects with identical ids are not equal.
            return Equals(SourceFormat, other.SourceFormat) && Equals(DestFormat, other.DestFormat);
        }

        // Standard equals implementation
        public override bool Equals(object obj)
        {
            return Equals(obj as SourceDestFormatPair);
        }

        // Standard equals implementation
        public override int GetHashCode()
        {
            unchecked
            {
                // Null sides hash as 17 and 19 so a null source and a null dest differ. The 397
                // multiplier makes swapped formats hash differently: (A, B) gives hash(A) ^
                // 397·hash(B), while (B, A) gives hash(B) ^ 397·hash(A).
                return (SourceFormat != null ? SourceFormat.GetHashCode() : 17) ^ (397 * (DestFormat != null ? DestFormat.GetHashCode() : 19));
            }
        }
    }
}
