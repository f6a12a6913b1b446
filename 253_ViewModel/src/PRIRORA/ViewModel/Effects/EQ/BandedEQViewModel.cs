/*
 * Base for equaliser view models built from a fixed list of bands. The bands are copied into a
 * read-only collection and split into three band groups offered by a group selector, and a gain
 * control is added last. Selecting any band makes the selector switch to a group that contains
 * that band's number. LoadInScope just loads all scoped children, so each of them binds itself.
 */
namespace PRIRORA.ViewModel.Effects.EQ
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using UIFramework;
    using UIFramework.Assigner;

    public abstract class BandedEQViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public const int BandGroupSize = 12;

        private readonly ReadOnlyCollection<BandViewModel> bands;
        private readonly BandGroupSelectorViewModel bandGroupSelector;
        private readonly GainViewModel gain;

        protected BandedEQViewModel(IEnumerable<BandViewModel> bands)
        {
            // ToArray enumerates the input once. A lazy sequence, such as the Select passed in by
            // DrawEQViewModel, is therefore not re-run, and the groups below share the same band
            // instances.
            AddChildren(this.bands = new ReadOnlyCollection<BandViewModel>(bands.ToArray()));

            AddChildren(bandGroupSelector = new BandGroupSelectorViewModel(
                new[] { BandGroup1 = new BandGroupViewModel(1, Bands.Take(BandGroupSize)),
                        BandGroup2 = new BandGroupViewModel(2, Bands.Skip(10).Take(BandGroupSize)),
                        BandGroup3 = new BandGroupViewModel(3, Bands.Skip(20).Take(BandGroupSize))}));

            foreach (var band in Bands)
            {
                // Every band is subscribed, so selecting a band in any group moves the selector to
                // a group holding it.
                band.Selected += BandOnClick;
            }

            AddChildren(gain = new GainViewModel());
        }

        public ReadOnlyCollection<BandViewModel> Bands { get { return bands; } }

        public BandGroupSelectorViewModel BandGroupSelector { get { return bandGroupSelector; } }

        public BandGroupViewModel BandGroup1 { get; private set; }
        public BandGroupViewModel BandGroup2 { get; private set; }
        public BandGroupViewModel BandGroup3 { get; private set; }

        public GainViewModel Gain { get { return gain; } }

        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
        }

        private void BandOnClick(object sender, EventArgs eventArgs)
        {
            var bandViewModel = sender as BandViewModel;
            BandGroupSelector.SelectGroupContainingBandNumber(bandViewModel.Number);
        }
    }
}
