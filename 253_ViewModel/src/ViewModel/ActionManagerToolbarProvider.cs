/*
 * Builds a "Mute Group Masters" menu node with one soft-key entry per mute group master, each
 * bound to the "MuteGroupingMasterSwitch" function in control section 5.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
namespace ViewModel
{
    internal class ActionManagerToolbarProvider : DomainManagerToolbarProvider
    {
        #region Construction methods

        public ActionManagerToolbarProvider()
        {
        } // ctor()

        #endregion Construction methods

        #region Methods

        internal MenuListNode PublishTextFile()
        {
            MenuListNode toolbarData = UpdateVector("Mute Group Masters");

            // The bounds come from the Group regularity range, inclusive at both ends. Each master
            // number appears in the label and as the fifth constructor argument, so master 3 gives
            // "MG Master 3".
            for (int MGMaster = AssignerRegularityHelper.Min(AssignerRegularity.Group); MGMaster <= AssignerRegularityHelper.Max(AssignerRegularity.Group); MGMaster++)
            {
                toolbarData.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MG Master " + MGMaster.ToString(), "MuteGroupingMasterSwitch", AssignerRegularity.MuteGroupMaster, 0, MGMaster, AssignerFunctionLocation.NormalMenuControlSection5, false)));
            }

            return
                (toolbarData);
        } // PublishTextFile()

        #endregion Methods

    } // class ActionManagerToolbarProvider
} // namespace ViewModel
