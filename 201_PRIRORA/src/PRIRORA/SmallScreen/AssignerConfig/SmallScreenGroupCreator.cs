/*
 * Builds all small-screen assigner groups by creating each builder in turn, from domain info
 * through keypad buttons, and calling its BuildGroups. The builders are discarded once they
 * finish. Initial group selections are made only after every group exists.
 */
using PRIRORA.SmallScreen.AssignerConfig.GroupBuilders;
using SmallScreen;
using PRIRORA.AssignerGroups;

namespace PRIRORA.SmallScreen.AssignerConfig
{
    public static class SmallScreenGroupCreator
    {
        public static void BuildGroups()
        {
            new DomainInfoDriveConverter().BuildGroups();
            new MemoryTypeDriveConverter().BuildGroups();
            new PaneTokenDriveConverter().BuildGroups();
            new ConfigInvokerDriveConverter().BuildGroups();
            new SelectionFunctionsGroupBuilder().BuildGroups();
            new EffectsGroupSharedFunctions(true).BuildGroups();
            new FxScreenGroupBuilder().BuildGroups();
            new AutomationGroups().BuildGroups();
            new UserButtonsGroups().BuildGroups();
            new KeypadButtonsGroups().BuildGroups();

            // This needs to be last as it requires the groups to already be built:
            GroupSelectionFunction.MakeInitialSelections();
        }
    }
}
