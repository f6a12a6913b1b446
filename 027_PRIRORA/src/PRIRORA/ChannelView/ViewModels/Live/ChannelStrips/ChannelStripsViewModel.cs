/*
 * Groups a twelve-strip range, a side bar and a bay section selector for the live strips view. The
 * range and side bar are built here and added as children; the selector is passed in and only
 * exposed.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.ChannelStrips
{
  using UIFramework;
  using UIFramework.Assigner;
  using PRIRORA.ViewModel.Channel;

  public class ChannelStripsViewModel : ContainerViewModel
  {
    private readonly StripRangeViewModel stripRange;
    public const int ChannelStripCount = 12;

    private readonly BaySectionSelectorViewModel baySectionSelector;

    private readonly StripsSideBarViewModel sideBar;

    public ChannelStripsViewModel(BaySectionSelectorViewModel baySectionSelector)
    {
      this.baySectionSelector = baySectionSelector;
      // Count is set in the initializer, before AddChildren, so the range already holds 12 strips
      // when added.
      AddChildren(stripRange = new StripRangeViewModel{ Count = ChannelStripCount });
      AddChildren(sideBar = new StripsSideBarViewModel());
    }

    public StripRangeViewModel StripRange => this.stripRange;

    public BaySectionSelectorViewModel BaySectionSelector => baySectionSelector;

    public StripsSideBarViewModel SideBar => sideBar;
  }
}
