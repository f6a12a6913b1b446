/*
 * Builds a boolean switch component, starting false, that chooses which of two allocated function
 * groups is passed to a third group under the name "StatusTimeSwapPoint". The constructor sets up
 * the switch parts and then allocates all three groups from the shared GroupSite singleton. Each
 * hardware update re-issues the link using the switch's current value.
 */
using AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    public class DeploymentProvider : ConnectionType
    {
        //Child Components
        private readonly PartitionEventArgs queryHeader; //TOD time
        private readonly PartitionEventArgs nextValues; //TODC time code
        private readonly PartitionEventArgs colorToken; //Button that selects which one of the above two to revert to.

        public DeploymentProvider()
            : base(BoolValueEventArgs.False)
        {
            // Create a physical switch component
            ReduceDatabase(new TextFile("StatusBarTimeIsTimeOfDay", AssignerRegularity.StatusFunctions, 0, 0, new[] {"TIME"}, this), new RegistryEventArgs(this), new DeploymentScope(this));

            // Group allocated as StatusFunctions; it is the group that receives the chosen group
            // in UpdateHardware.
            queryHeader = Singleton<GroupSite>.Instance
                .AllocatePlugin(new FunctionGroupId("StatusFunctions", AssignerRegularity.StatusFunctions, 0, 0));
            // Group allocated as StatusBarTimeCodeFunctions; it is chosen when the switch is
            // false.
            nextValues = Singleton<GroupSite>.Instance
                .AllocatePlugin(new FunctionGroupId("StatusBarTimeCodeFunctions", AssignerRegularity.StatusFunctions, 0, 0));
            // Group allocated as StatusBarTimeOfDayFunctions; it is chosen when the switch is
            // true.
            colorToken = Singleton<GroupSite>.Instance
                .AllocatePlugin(new FunctionGroupId("StatusBarTimeOfDayFunctions", AssignerRegularity.StatusFunctions, 0, 0));
        }

        protected override void UpdateHardware()
        {
            // True passes the StatusBarTimeOfDayFunctions group and false the
            // StatusBarTimeCodeFunctions group, always under the same point name.
            queryHeader.ListDeployment("StatusTimeSwapPoint", ChangeIcon.BoolValue ? colorToken : nextValues);
        }
    }
}
