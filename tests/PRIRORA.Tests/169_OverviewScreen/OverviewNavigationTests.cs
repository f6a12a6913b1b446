using System.Linq;
using PRIRORA.FrontPanel.Shared.ViewModel;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using static PRIRORA.GUIUtils.OverviewGuiUtils;

namespace PRIRORA.Tests.OverviewScreen
{
    /// <summary>
    /// The overview data root's page navigation (8 page buttons a set, as ContextTableDriveConverter
    /// builds it): a view's paging range becomes sets of page buttons, padded to whole sets, and the
    /// next-set command wraps round.
    /// </summary>
    public class OverviewNavigationTests
    {
        [Fact]
        public void A_views_pages_come_in_sets_of_eight_and_the_next_set_command_wraps()
        {
            var navigation = new OverviewNavigationViewModel(8);
            var paging = new IntAssignerControlViewModel(3);

            navigation.BuildPagingSet(OverviewScreenViewOptions.Inputs, paging, new IntAssignerControlViewModel(1),
                new IntAssignerControlViewModel(10), OverviewScreenPageFormat.Page, null);
            navigation.ChangeActiveViewSet(OverviewScreenViewOptions.Inputs);

            Assert.Equal(2, navigation.NumPageSets);
            Assert.Equal(3, navigation.PagingFunctionIntValue);
            Assert.Equal(8, navigation.SelectedSetNumPages);
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7", "8" },
                navigation.CurrentPageSetButtonsList.Select(b => b.Content));
            Assert.True(navigation.CurrentPageSetButtonsList[2].IsSelected);
            Assert.Equal(1, navigation.CurrentPageSetButtonsList.Count(b => b.IsSelected));

            navigation.SelectNextNavigationPageCmd.Execute(null);
            Assert.Equal(2, navigation.SelectedSetIndex);
            Assert.Equal(2, navigation.SelectedSetNumPages);
            Assert.Equal(8, navigation.CurrentPageSetButtonsList.Count);
            Assert.Null(navigation.CurrentPageSetButtonsList[2].SelectCommand);

            navigation.SelectNextNavigationPageCmd.Execute(null);
            Assert.Equal(1, navigation.SelectedSetIndex);
        }

        [Fact]
        public void A_view_with_no_paging_built_shows_no_page_buttons()
        {
            var navigation = new OverviewNavigationViewModel(8);
            navigation.BuildPagingSet(OverviewScreenViewOptions.Inputs, new IntAssignerControlViewModel(1),
                new IntAssignerControlViewModel(1), new IntAssignerControlViewModel(4), OverviewScreenPageFormat.Item, 48);

            navigation.ChangeActiveViewSet(OverviewScreenViewOptions.Outputs);

            Assert.Empty(navigation.CurrentPageSetButtonsList);
            Assert.Equal(0, navigation.NumPageSets);
        }
    }
}
