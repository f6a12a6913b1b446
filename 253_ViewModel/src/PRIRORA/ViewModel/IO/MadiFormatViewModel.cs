/*
 * An empty view model type derived from the framework ViewModel base. Its parameterless
 * constructor adds nothing beyond base construction, and the class declares no other members, so
 * it has no behavior of its own.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.ViewModelAttributes;
using PRIRORA.Utils.Misc;
using static PRIRORA.NetworkTypes.AssignerHelpers;
using static PRIRORA.NetworkTypes.AssignerRegularityHelper;
using static PRIRORA.NetworkTypes.MiscAssignerArgs;
using static PRIRORA.Utils.Misc.EnumHelper;

namespace PRIRORA.ViewModel.IO
{
    public class MadiFormatViewModel : PRIRORA.UIFramework.ViewModel
    {
        public MadiFormatViewModel()
        {
        }
    }
}
