namespace GraphicsAssigner
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib.GroupHelpers;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// The group maker.
    /// </summary>
    internal sealed class FormCollectionActivityQueue
    {
        /// <summary>
        /// The FNV-1a offset basis.
        /// </summary>
        private const uint FnvHashBasis = 2166136261u;

        /// <summary>
        /// The FNV-1a prime.
        /// </summary>
        private const uint FnvHashXorAmount = 16777619u;

        /// <summary>
        /// Returns the FNV-1a hash of the specified string. This is a very fast algorithm.
        /// </summary>
        /// <param name="text">
        /// The text to hash.
        /// </param>
        /// <returns>
        /// The FNV-1a hash of the specified string
        /// </returns>
        internal static uint ChangeVector(string text)
        {
            // A null string hashes to 0, while an empty string hashes to the offset basis, so the
            // two stay distinct.
            uint hash = 0;
            if (text != null)
            {
                hash = FnvHashBasis;
                for (int i = 0; i < text.Length; ++i)
                {
                    // The multiply wraps modulo 2^32 by design; unchecked keeps it from throwing
                    // in a checked build.
                    unchecked
                    {
                        // Each UTF-16 char is XORed in whole, not byte by byte, so non-ASCII text
                        // hashes differently from byte-wise FNV-1a.
                        hash = (text[i] ^ hash) * FnvHashXorAmount;
                    }
                }
            }

            return hash;
        }
    }
}
