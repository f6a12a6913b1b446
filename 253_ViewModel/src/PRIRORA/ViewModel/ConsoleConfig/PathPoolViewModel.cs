/*
 * Keeps a PathPoolUsageStatisticsViewModel in step with four path-pool counters held as int
 * assigner controls in the backing data. The constructor subscribes one handler per counter, and
 * each handler copies the sender's IntValue into the matching statistics property.
 * RefreshUsageStatistics copies all four at once without waiting for change events.
 */
using System;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.ConsoleConfig
{
  public class PathPoolViewModel : PathPoolBaseViewModel
  {
    public PathPoolViewModel(BackingDataPathPoolViewModel backingDataProcessingTypeViewModel)
      : base(backingDataProcessingTypeViewModel)
    {
      // Created before the subscriptions below, because every handler writes into this object.
      PathsUsageStatisticsViewModel = new PathPoolUsageStatisticsViewModel();

      backingDataProcessingTypeViewModel.MaxAvailableDspPaths.IntValueChanged += MaxAvailableDspPaths_UIChanged;
      backingDataProcessingTypeViewModel.NumOfEngagedDspPaths.IntValueChanged += NumOfEngagedDspPaths_UIChanged;
      backingDataProcessingTypeViewModel.MaxAvailableInUsePaths.IntValueChanged += MaxAvailableInUsePaths_UIChanged;
      backingDataProcessingTypeViewModel.NumOfEngagedInUsePaths.IntValueChanged += NumOfEngagedInUsePaths_UIChanged;
    }

    public PathPoolUsageStatisticsViewModel PathsUsageStatisticsViewModel { get; set; }

    void MaxAvailableDspPaths_UIChanged(object sender, EventArgs e)
    {
      var thisValue = sender as IntAssignerControlViewModel;

      // A sender that is not an IntAssignerControlViewModel is ignored, so the statistics keep
      // their previous value.
      if (thisValue == null)
        return;

      PathsUsageStatisticsViewModel.MaxAvailableDspPaths = thisValue.IntValue;
    }

    void NumOfEngagedDspPaths_UIChanged(object sender, EventArgs e)
    {
      var thisValue = sender as IntAssignerControlViewModel;

      if (thisValue == null)
        return;

      PathsUsageStatisticsViewModel.NumOfEngagedDspPaths = thisValue.IntValue;
    }

    void MaxAvailableInUsePaths_UIChanged(object sender, EventArgs e)
    {
      var thisValue = sender as IntAssignerControlViewModel;

      if (thisValue == null)
        return;

      PathsUsageStatisticsViewModel.MaxAvailableInUsePaths = thisValue.IntValue;
    }

    void NumOfEngagedInUsePaths_UIChanged(object sender, EventArgs e)
    {
      var thisValue = sender as IntAssignerControlViewModel;

      if (thisValue == null)
        return;

      PathsUsageStatisticsViewModel.NumOfEngagedInUsePaths = thisValue.IntValue;
    }

    public void RefreshUsageStatistics(BackingDataPathPoolViewModel backingDataProcessingTypeViewModel)
    {
      // Setting MaxAvailableDspPaths always recomputes the percentage and raises its events, even
      // when the value is unchanged. The in-use setter also recomputes, so the final percentage is
      // right in either order. For example, max 8 and in use 2 give 25, and max 0 gives 0.
      PathsUsageStatisticsViewModel.MaxAvailableDspPaths = backingDataProcessingTypeViewModel.MaxAvailableDspPaths.IntValue;
      PathsUsageStatisticsViewModel.MaxAvailableInUsePaths = backingDataProcessingTypeViewModel.MaxAvailableInUsePaths.IntValue;
      PathsUsageStatisticsViewModel.NumOfEngagedInUsePaths = backingDataProcessingTypeViewModel.NumOfEngagedInUsePaths.IntValue;
      PathsUsageStatisticsViewModel.NumOfEngagedDspPaths = backingDataProcessingTypeViewModel.NumOfEngagedDspPaths.IntValue;
    }
  }
}
