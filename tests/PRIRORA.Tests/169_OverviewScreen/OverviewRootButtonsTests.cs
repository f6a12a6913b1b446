using System;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.AssignerConfig.GroupBuilders;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.RalneRenPlatform;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.OverviewScreen
{
    /// <summary>
    /// The overview's view select, paging and output type buttons: its group builder asks their
    /// functions of the front panel, which makes them (109's OverviewRootGroups).
    /// </summary>
    public class OverviewRootButtonsTests
    {
        static OverviewRootButtonsTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void TheOverviewsViewPagingAndOutputButtonsAskTheFunctionsTheFrontPanelMakes()
        {
            // A fresh assigner stands for the front panel's, put back after.
            using (new PathNumMapFixture())
            {
                // The front panel's start (FrontPanelGroupCreator).
                new OverviewRootGroups().BuildGroups();

                // The overview start's "Function and Control Groups" step.
                var type = typeof(global::OverviewScreen.ContextTableDriveConverter).Assembly.GetType("OverviewScreen.IconLoaderDriveConverter", true);
                ((GroupBuilder)Activator.CreateInstance(type, true)).BuildGroups();

                var frontPanel = (IAssignerInternals)Assigner.TheAssigner;
                var asked = 0;
                foreach (var groupName in new[] { "OverviewRootFunctionGroup", "OverviewZoomFunctionGroup" })
                {
                    var group = GroupManager.Instance.FindFunctionGroup(new FunctionGroupId(groupName, AssignerRegularity.PerSurface, 0, 0));
                    // The zoom group's first function, the zoom mode, is made by the front panel's
                    // start with its showfile storage (FrontPanelApp), not by OverviewRootGroups.
                    foreach (var id in group.GetFunctionIds().Skip(groupName == "OverviewZoomFunctionGroup" ? 1 : 0))
                    {
                        Assert.Equal(AssignerFunctionLocation.FrontPanel, Assert.IsType<NetworkFunctionId>(id).Location);
                        Assert.True(frontPanel.FindFunctionLocally(id) != null, id + " is made by no front panel builder");
                        asked++;
                    }
                }
                Assert.Equal(27, asked);
            }
        }
    }
}
