/*
 * Wraps one AssignerRegularity value for display, pairing it with the full display name that
 * AssignerRegularityNamesHelper computes once in the constructor and never updates.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.Routing
{
    public class RegularityViewModel : UIFramework.ViewModel
    {
        public RegularityViewModel(AssignerRegularity regularity)
        {
            Regularity = regularity;
            DisplayName = AssignerRegularityNamesHelper.FullDisplayName(regularity);
        }

        public AssignerRegularity Regularity { get; private set; }
        public string DisplayName { get; private set; }
    }
}
