using System;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.GenericControl
{
    internal static class OwnershipStateExtensions
    {
        /// <summary>
        /// Each array is {denotation, informative}; the trailing space in "Own " and "Rel " is kept
        /// in the denotation string.
        /// </summary>
        private static readonly string[] ownStrings = { "Own ",
            "Own" };
        private static readonly string[] takeStrings = { "Take", "Take" };
        private static readonly string[] releaseStrings = { "Rel ",
            "Release" };
        /// <summary>
        /// Indeterminate shares the same array as NotOwned, so both states display identically.
        /// </summary>
        private static readonly string[] indeterminateStrings = ownStrings;

        /// <summary>
        /// Translates an <see cref="OwnershipState"/> to a pair of denotation string
        /// and informative string.
        /// </summary>
        /// <param name="state"> The state to translate. </param>
        /// <returns>
        /// A pair where the first item is a denotation string and
        /// the second item is an informative string corresponding for the provided
        /// state.
        /// </returns>
        public static string[] ToDisplayStrings(this OwnershipState state)
        {
            // Returns the shared static arrays, so a caller that writes into the result changes
            // the labels for every later call.
            switch (state)
            {
                case OwnershipState.Indeterminate:
                    return indeterminateStrings;

                case OwnershipState.NotOwned:
                    return ownStrings;

                case OwnershipState.Owned:
                    return takeStrings;

                case OwnershipState.Unregistered:
                    return releaseStrings;
            }

            // Reached for any enum value not listed above.
            throw new ArgumentOutOfRangeException();
        }
    }
}
