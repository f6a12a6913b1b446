using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// ConnectLayoutProvider provides a regular that is unique mod 2 long for a bus without repeats
    /// </summary>
    internal sealed class NetworkDesignerActivityService
    {
        /// <summary>
        /// Leads use Bus Route to uniquely indentify themselves. As it is called 
        /// by Options somewhere else, this function is an LayoutResolver function to help it out and
        /// make sure it picks up the same value.
        /// </summary>
        /// <param name="categoryHeader">The AssignerName.</param>
        /// <returns>A unique regular.</returns>
        internal static uint LoadActivity(
            string
                categoryHeader) //Designed to not actually clash with anything but to not return a negative integer, which would be a nuissance for a server.
        {
            // A null name hashes to 0. An empty string returns the starting value 2166136261, so
            // the two differ.
            uint b = 0;
            if (categoryHeader != null)
            {
                // These are the 32-bit FNV-1a offset basis and prime. Changing either changes
                // every regular already in use.
                const uint c = 2166136261;
                b = c;
                const uint d = 16777619;
                for (int e = 0; e < categoryHeader.Length; ++e)
                {
                    // Each 16-bit char is XORed in whole, not byte by byte. The multiply wraps
                    // modulo 2^32 in the default unchecked context, and uint keeps the result
                    // non-negative.
                    b = (categoryHeader[e] ^ b) * d;
                }
            }

            return b;
        }
    }
}
