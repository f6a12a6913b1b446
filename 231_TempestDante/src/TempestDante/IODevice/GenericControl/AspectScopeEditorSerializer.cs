/*
 * Maps each ownership state to a pair of menu texts, a short form and a long form, for example
 * "Rel " and "Release" for Lock.
 */
using System;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.GenericControl {
    internal static class AspectScopeEditorSerializer {
        private static readonly string[] ownTexts = { "Own ", "Own" };
        private static readonly string[] takeTexts = { "Take", "Take" };
        private static readonly string[] releaseTexts = { "Rel ", "Release" };
        /// <summary>
        /// Unknown shows the same texts as Own.
        /// </summary>
        private static readonly string[] unknownTexts = ownTexts;

        /// <summary>
        /// The same static arrays are returned on every call. Any state outside the four listed
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static string[] LoadMenu(this OwnershipState state) {
            switch (state) {
                case OwnershipState.Unknown:
                    return unknownTexts;
                case OwnershipState.Own:
                    return ownTexts;
                case OwnershipState.Take:
                    return takeTexts;
                case OwnershipState.Lock:
                    return releaseTexts;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
