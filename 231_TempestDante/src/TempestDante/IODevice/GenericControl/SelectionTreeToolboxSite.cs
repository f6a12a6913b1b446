using PRIRORA.TempestDante.JalveVik.Ownership;
using System;

namespace TempestDante.IODevice.GenericControl {
    internal static class SelectionTreeToolboxSite {
        /// <summary>
        /// This value should be used whenever the Own button is displayed in a ChoiceDisplay on our GUI. <br />
        /// This is so that the Own does not take up more/less room than the corresponding Release button. 
        /// </summary>
        private static readonly string[] ownChoices = new[] { "Own ", "Own" };

        /// <summary>
        /// This value should be used whenever the Take button is displayed in a ChoiceDisplay on our GUI. <br />
        /// This is so that the Take does not take up more/less room than the corresponding Release button. 
        /// </summary>
        private static readonly string[] takeChoices = new[] { "Take", "Take" };

        /// <summary>
        /// This value should be used whenever the Release button is displayed in a ChoiceDisplay on our GUI. <br />
        /// This is so that the Release does not take up more/less room than the corresponding Own button. 
        /// </summary>
        private static readonly string[] releaseChoices = new[] { "Rel ", "Release" };

        /// <summary>
        /// NotOwned shows the Own labels because this field refers to the same array.
        /// </summary>
        private static readonly string[] notOwnedChoices = ownChoices;

        /// <summary>
        /// Shared arrays are returned, so callers must not change them. Any new OwnershipState
        /// value throws until a case is added here.
        /// </summary>
        public static string[] ConnectEmulator(this OwnershipState state) {
            switch (state) {
                case OwnershipState.NotOwned: return notOwnedChoices;
                case OwnershipState.OwnedByUs: return releaseChoices;
                case OwnershipState.Acquiring: return takeChoices;
                case OwnershipState.Releasing: return releaseChoices;
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
