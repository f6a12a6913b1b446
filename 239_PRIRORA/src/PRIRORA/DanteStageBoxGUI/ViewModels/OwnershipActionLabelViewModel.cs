using System;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    /// <summary>
    /// display the relevant action label that shows what action clicking the dante ownership
    /// button will perform
    /// </summary>
    public sealed class OwnershipActionLabelViewModel : ViewModel
    {
        /// <summary>
        /// The label follows the ownership control for the life of this object, since the handler
        /// is never detached.
        /// </summary>
        public OwnershipActionLabelViewModel(EnumAssignerControlViewModel<OwnershipState> ownershipStateViewModel)
        {
            ownershipStateViewModel.ValueChanged += OwnershipControlOnStateChanged;
            // Set the initial text from the current state, because ValueChanged only fires on
            // later changes.
            ConfigureValue(ownershipStateViewModel.Value);
        }

        private static string GetButtonPromptText(OwnershipState ownershipState)
        {
            // Unknown maps to an empty label; any state not listed here throws rather than showing
            // stale text.
            switch (ownershipState)
            {
                case OwnershipState.Unknown:
                    return String.Empty;

                case OwnershipState.Unowned:
                    return "Own";

                case OwnershipState.OtherHost:
                    return "Take";

                case OwnershipState.LocalHost:
                    return "Release";

                default:
                    throw new ArgumentOutOfRangeException("ownershipState");
            }
        }

        public string Value
        {
            get { return valuesToken; }
            private set
            {
                // Skipping equal strings avoids raising PropertyChanged when the state changes but
                // the label text stays the same.
                if (valuesToken == value) return;
                valuesToken = value;
                // ReSharper disable once ExplicitCallerInfoArgument
                OnPropertyChanged("Value");
            }
        }

        private void ConfigureValue(OwnershipState ownershipState)
        {
            Value = GetButtonPromptText(ownershipState);
        }

        private void OwnershipControlOnStateChanged(Object sender, EventArgs e)
        {
            // The sender must be the same EnumAssignerControlViewModel subscribed in the
            // constructor, or this cast throws.
            ConfigureValue(((EnumAssignerControlViewModel<OwnershipState>)sender).Value);
        }

        /// <summary>
        /// Action Token Display String
        /// </summary>
        private String valuesToken;
    }
}
