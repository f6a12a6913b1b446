/*
 * Builds a "Mute Group Masters" node with one "MG Master" leaf per value in the inclusive Min to
 * Max range that AssignerRegularityHelper gives for FourBanks_Twelve. Each leaf passes that value
 * as its fifth argument. Nothing is cached, so every call of AttachXmlFile runs the loop again.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class MethodTokenReferenceToken : ConditionEditorReferenceToken
    {
        public MethodTokenReferenceToken()
        {
        }

        internal MenuListNode AttachXmlFile()
        {
            MenuListNode muteGroupMasters = SaveIcon("Mute Group Masters");

            for (int ch = AssignerRegularityHelper.Min(AssignerRegularity.FourBanks_Twelve);
                ch <= AssignerRegularityHelper.Max(AssignerRegularity.FourBanks_Twelve);
                ch++)
            {
                muteGroupMasters.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("MG Master " + ch,
                        "MuteGroupingMasterSwitch",
                        AssignerRegularity.DSPEightBus_TwelveBack,
                        0, ch, AssignerFunctionLocation.eFaceAndCentre))
                    );
            }

            return muteGroupMasters;
        }
    }
}
