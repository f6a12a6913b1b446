/*
 * Builds a new "Mute Group Masters" branch on each call, with one soft-key item per mute group
 * master index. The indices run from the helper's minimum to its maximum, both inclusive. Nothing
 * is cached.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal class IconHelperBuilderType : MenuProviderBuilderType
    {
        public IconHelperBuilderType()
            : base()
        {
        }

        internal MenuListNode DeleteActivity()
        {
            var activity = SortCondition("Mute Group Masters");
            // Both bounds are inclusive; for example, a minimum of 1 and a maximum of 4 yields
            // four items, "MG Master 1" through "MG Master 4".
            for (int i = AssignerRegularityHelper.Min(AssignerRegularity.MuteGroupMaster); i <= AssignerRegularityHelper.Max(AssignerRegularity.MuteGroupMaster); i++)
            {
                // The index goes into the second numeric argument, the first stays 0, and the item
                // is placed at location Both.
                activity.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MG Master " + i, "MuteGroupingMasterSwitch", AssignerRegularity.MuteGroup, 0, i, AssignerFunctionLocation.Both)));
            }
            return activity;
        }
    }
}
