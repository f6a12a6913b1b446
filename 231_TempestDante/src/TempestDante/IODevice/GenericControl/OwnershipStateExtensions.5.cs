/*
 * Maps each OwnershipState to a pair of labels whose first entry is four characters long. NotOwned
 * shares the Owned pair, so both give "Own " and "Own". Any other value throws
 * ArgumentOutOfRangeException.
 */
using System;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.GenericControl {
    static class OwnershipStateExtensions {
        private static readonly string[] Owned = new string[] { "Own ", "Own" };
        private static readonly string[] BeingTaken = new string[] { "Take", "Take" };
        private static readonly string[] BeingReleased = new string[] { "Rel ", "Release" };
        private static readonly string[] NotOwned = Owned;

        /// <summary>
        /// Every call for a given state returns the same array instance, not a copy.
        /// </summary>
        public static string[] UnregisterEditor(this OwnershipState state) {
            switch (state) {
                case OwnershipState.NotOwned:
                    return NotOwned;
                case OwnershipState.Owned:
                    return Owned;
                case OwnershipState.Taking:
                    return BeingTaken;
                case OwnershipState.Releasing:
                    return BeingReleased;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
