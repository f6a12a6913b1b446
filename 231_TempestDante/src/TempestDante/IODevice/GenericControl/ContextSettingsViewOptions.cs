/*
 * Maps each OwnershipState to a pair of legend strings. The pairs are shared static arrays, and
 * callers receive the arrays themselves rather than copies.
 */
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
    internal static class OwnershipStateExtensions
    {
        private static readonly string[] READ_ONLY = {"Own ","Own"};
        private static readonly string[] READ_WRITE = {"Take","Take"};
        private static readonly string[] CLEAR = {"Rel ","Release"};
        /// <summary>
        /// DEFAULT refers to the same array as READ_ONLY, so the Unowned and Unknown cases return
        /// one shared instance.
        /// </summary>
        private static readonly string[] DEFAULT = READ_ONLY;

        /// <summary>
        /// Unowned and Unknown share the "Own" legends; a value outside the four cases throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string[] ToDisplayStrings(this OwnershipState ownershipState)
        {
            switch (ownershipState)
            {
                case OwnershipState.Unowned:
                    return DEFAULT;
                case OwnershipState.Unknown:
                    return READ_ONLY;
                case OwnershipState.OtherHost:
                    return READ_WRITE;
                case OwnershipState.LocalHost:
                    return CLEAR;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

    }
}
