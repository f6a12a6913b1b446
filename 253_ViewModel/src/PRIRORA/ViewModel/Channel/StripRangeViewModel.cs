/*
 * Creates a fixed, numbered set of channel strips once the strip count is assigned. Setting Count
 * builds StripViewModels numbered from FirstStripNumber upward and registers them as children in
 * one read-only collection. Until then Strips is null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    public class StripRangeViewModel : ContainerViewModel
    {
        public const int FirstStripNumber = 1;
        private int count;
        private ReadOnlyCollection<StripViewModel> strips;

        public StripRangeViewModel()
        {
        }

        public int Count
        {
            get { return count; }
            // Allowed once: any assignment after a non-zero count throws InvalidOperationException
            // because the strips already exist. Count 4 yields strips numbered 1 to 4.
            set
            {
                if (count != 0)
                {
                    throw new System.InvalidOperationException("Strip count has already been set");
                }
                count = value;
                CreateStrips();
            }
        }

        public ReadOnlyCollection<StripViewModel> Strips
        {
            get { return strips; }
            private set { strips = value; }
        }

        private void CreateStrips()
        {
            IEnumerable<int> nums = Enumerable.Range(FirstStripNumber, Count);
            // ToArray builds every strip once, so Strips and the registered children hold the same
            // instances.
            AddChildren(Strips = new ReadOnlyCollection<StripViewModel>(nums.Select(CreateStrip).ToArray()));
        }

        [SuppressMessage ("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static StripViewModel CreateStrip(int numb)
        {
            return new StripViewModel
                {
                    Number = numb,
                };
        }
    }
}
