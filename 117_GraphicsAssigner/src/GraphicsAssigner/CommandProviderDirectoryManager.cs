namespace GraphicsAssigner
{
    using System;

    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// A small utility class that computes string hash codes.
    /// </summary>
    internal sealed class CommandProviderDirectoryManager
    {
        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <param name="value">
        /// The string to hash.
        /// </param>
        /// <returns>
        /// System.UInt32.
        /// </returns>
        internal static uint DisconnectEditor(string value)
        {
            // A null string hashes to 0, while an empty string returns the starting offset value.
            uint hash = default;

            if (value != null)
            {
                hash = 2166136261;
                for (var i = 0; i < value.Length; i++)
                {
                    // Multiplication wraps in unchecked uint arithmetic, which this hash relies
                    // on; each character's UTF-16 code is mixed in before multiplying.
                    hash = (value[i] ^ hash) * 16777619;
                }
            }

            return hash;
        }
    }
}
