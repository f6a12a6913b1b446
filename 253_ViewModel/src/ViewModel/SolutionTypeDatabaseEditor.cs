/*
 * Builds a node of mute group master items, one for each index from Min to Max of Only_29
 * inclusive. Each item passes Only_5 with index 0 and the master number as the fifth argument.
 * Nothing is cached, so every call of CleanQueue builds the list again.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class SolutionTypeDatabaseEditor : PathSettingsDatabaseEditor
    {
        public SolutionTypeDatabaseEditor()
        {
        }

        internal MenuListNode CleanQueue()
        {
            MenuListNode masters = IncreaseAssembly("Mute Group Masters");
            for (int master = AssignerRegularityHelper.Min(AssignerRegularity.Only_29); master <= AssignerRegularityHelper.Max(AssignerRegularity.Only_29); master++)
            {
                masters.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MG Master " + master, "MuteGroupingMasterSwitch", AssignerRegularity.Only_5, 0, master,
                    AssignerFunctionLocation.FirstSoftKey, false, null, null, null)));
            }
            return masters;
        }
    }
}
