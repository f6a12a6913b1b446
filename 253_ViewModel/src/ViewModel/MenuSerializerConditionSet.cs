/*
 * Builds a "Mute Group Masters" menu branch with one switch item per mute group master number,
 * each labelled "MG Master n". A new tree is built on every call and nothing is cached.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class MenuSerializerConditionSet : FunctionCollectionConditionSet
    {
        public MenuSerializerConditionSet()
        {

        }

        internal MenuListNode SelectBookmark()
        {
            MenuListNode _muteMasters = FunctionCollectionConditionSet.AttachStub("Mute Group Masters");
            // Both ends of the range are included, so a range of 1 to 4 adds four items, MG Master
            // 1 through MG Master 4.
            for (int _strip = AssignerRegularityHelper.Min(AssignerRegularity.MuteGroupMasters);
                _strip <= AssignerRegularityHelper.Max (AssignerRegularity.MuteGroupMasters); _strip++)
            {
                _muteMasters.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MG Master " + _strip,
                    "MuteGroupingMasterSwitch", AssignerRegularity.Dim, 0, _strip, AssignerFunctionLocation.FunctionsDisplay,
                    false, null, null, null)));
            }
            return _muteMasters;
        }
    }
}
