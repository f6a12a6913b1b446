/*
 * Creates a fixed row of strip view models once the strip count is known. Assigning Count builds
 * strips numbered from FirstStripNumber, so a Count of 4 yields strips 1, 2, 3 and 4, and adds
 * them as children; Strips stays null until then.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ChannelView.ViewModels.Live.ChannelStrips
{
    public class StripRangeViewModel : ContainerViewModel
    {
        public const int FirstStripNumber = 1;
        private int childWindow;
        private ReadOnlyCollection<StripViewModel> lastVersion;

        public StripRangeViewModel()
        {
        }

        public int Count
        {
            get { return childWindow; }
            set
            {
                // Zero marks the count as unset, so a nonzero count can be set only once;
                // assigning 0 builds an empty collection and still allows further sets.
                if (childWindow != 0)
                {
                    throw new InvalidOperationException("Strip count has already been set");
                }

                childWindow = value;
                SplitSolutionAndAddCommand();
            }
        }

        public ReadOnlyCollection<StripViewModel> Strips
        {
            get { return lastVersion; }
            private set { lastVersion = value; }
        }

        private void SplitSolutionAndAddCommand()
        {
            // Causes strip view models to be created for each strip position
            AddChildren(
                Strips =
                    new ReadOnlyCollection<StripViewModel>(Enumerable.Range(FirstStripNumber, Count)
                        .Select(nameToken => new StripViewModel(nameToken)).ToArray()));
        }
    }
}
