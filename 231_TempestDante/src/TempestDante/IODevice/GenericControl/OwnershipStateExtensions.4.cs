/*
 * Maps an ownership state to a pair of action labels.
 */
namespace TempestDante.IODevice.GenericControl
{
    using System;

    using PRIRORA.TempestDante.JalveVik.Ownership;

    internal static class OwnershipStateExtensions
    {
        #region Static Fields

        /// <summary>
        /// Each array holds two labels. The first is padded to four characters and the second is
        /// the full word.
        /// </summary>
        private static readonly string[] OwnLabels = {"Own ", "Own"};
        private static readonly string[] TakeLabels = {"Take", "Take"};
        private static readonly string[] ReleaseLabels = {"Rel ", "Release"};
        /// <summary>
        /// UnRestricted uses the same array instance as Owned.
        /// </summary>
        private static readonly string[] UnrestrictedLabels = OwnLabels;
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns the shared static arrays, so a caller that writes into one changes the labels
        /// for every later call. A state value outside the four listed cases throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string[] CheckAction(this OwnershipState ownershipState)
        {
            switch (ownershipState)
            {
                case OwnershipState.UnRestricted:
                    return UnrestrictedLabels;
                case OwnershipState.Owned:
                    return OwnLabels;
                case OwnershipState.TakeAvailable:
                    return TakeLabels;
                case OwnershipState.TakeBlocked:
                    return ReleaseLabels;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }
}
