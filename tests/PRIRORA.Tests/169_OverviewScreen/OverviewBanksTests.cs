using Xunit;

namespace PRIRORA.Tests.OverviewScreen
{
    /// <summary>
    /// The overview's banks take the lit view's layer: the start's first assignments (a parent's before its children's)
    /// must make every bank's group assigner before the data root's groups bring the front panel's lit view, page and
    /// layer metadata, whose handlers swap each bank's layer (a bank with no assigner threw, and those after it kept none).
    /// </summary>
    public class OverviewBanksTests
    {
        [Fact]
        public void TheDataRootMakesItsBanksAssignersBeforeItAssignsItsViewSelects()
        {
            // The data root and its banks hold WPF types (Visibility), which Mono cannot load, so the order is read
            // from the data root's compiled first assignments.
            int banks = CompiledCode.FirstCallAt("OverviewScreen.exe", "OverviewScreen.ContextTableDriveConverter", "MakeInitialAssignments", "MakeInitialAssignments");
            int groups = CompiledCode.FirstCallAt("OverviewScreen.exe", "OverviewScreen.ContextTableDriveConverter", "MakeInitialAssignments", "Assign");
            Assert.True(banks < groups, "the data root assigns its groups before its banks make their group assigners");
        }
    }
}
