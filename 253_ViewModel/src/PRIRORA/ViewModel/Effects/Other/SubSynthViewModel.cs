/*
 * Builds the full-size SubSynth view model: four bands plus global sub-gain and LF-boost controls.
 * Each band has reset and in switches grouped by a multi-switch, a selectable gain control, and a
 * one-bar meter with no overload display. A frequency page adds a view switch, one select switch
 * per band, and shared centre-frequency, bandwidth and gain controls. The constructor creates
 * every control and registers it as a child. LoadInScope passes the scope to the children and then
 * binds the controls to keys: the band selects as "FreqPageSelectBand<n>", then the unsuffixed
 * global controls.
 */
namespace PRIRORA.ViewModel.Effects.Other
{
    using System.Collections.Generic;
    using System.Linq;
    using NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;

    public class SubSynthViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Sets both the band count and the number of band-select switches, which keeps the two
        /// arrays the same length; LoadInScope indexes FreqPageBandSelect over this same range.
        /// </summary>
        private const int ExpectedNumberOfBands = 4;

        public SubSynthViewModel()
        {
            var bandNumbers = Enumerable.Range(1, ExpectedNumberOfBands);
            Bands = bandNumbers.Select(bandNumber => new Band(bandNumber)).ToArray();

            // The lambda ignores the band number: only the array position links a switch to its
            // band, with index i belonging to band i + 1.
            this.FreqPageBandSelect =
                Enumerable.Range(1, ExpectedNumberOfBands)
                    .Select(bandNumber => new LedSwitchAssignerControlViewModel())
                    .ToArray();

            // Child order is the four Band containers, then the four band-select switches, then
            // the six global and frequency-page controls.
            AddChildren(Bands.Concat<ViewModel>(this.FreqPageBandSelect)
                        .Concat(new ViewModel[]
                                {
                                    this.SubGain = new SelectableRealAssignerControlData(),
                                    this.LfBoost = new SelectableRealAssignerControlData(),
                                    this.FreqPageView = new LedSwitchAssignerControlViewModel(),
                                    this.FreqPageCentreFreq = new SelectableRealAssignerControlData(),
                                    this.FreqPageBandwidth = new SelectableRealAssignerControlData(),
                                    this.FreqPageGain = new SelectableRealAssignerControlData(),
                                }));
        }

        public EffectsRackType EffectType { get { return EffectsRackType.SubSynth; } }

        public Band[] Bands { get; private set; }

        public SelectableRealAssignerControlData SubGain { get; private set; }

        public SelectableRealAssignerControlData LfBoost { get; private set; }

        public LedSwitchAssignerControlViewModel FreqPageView { get; private set; }

        public LedSwitchAssignerControlViewModel[] FreqPageBandSelect { get; private set; }

        public SelectableRealAssignerControlData FreqPageCentreFreq { get; private set; }

        public SelectableRealAssignerControlData FreqPageBandwidth { get; private set; }

        public SelectableRealAssignerControlData FreqPageGain { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);

            // Band number n maps to the switch at index n - 1, so band 2 binds
            // FreqPageBandSelect[1] to "FreqPageSelectBand2"; the cast gives the dictionary the
            // key type that BuildAssignerControls takes.
            assignerScope.BuildAssignerControls(
                Enumerable.Range(1, ExpectedNumberOfBands).ToDictionary(
                    bandNumber => (IBuildsAssignerControl)FreqPageBandSelect[bandNumber - 1],
                    bandNumber => "FreqPageSelectBand" + bandNumber));

            // The global and frequency-page controls use keys with no band suffix.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                    {
                          { this.SubGain, "SubGain" },
                          { this.LfBoost, "LfBoost" },
                          { this.FreqPageView, "FreqPageView" },
                          { this.FreqPageCentreFreq, "FreqPageCentreFreq" },
                          { this.FreqPageBandwidth, "FreqPageBandwidth" },
                          { this.FreqPageGain, "FreqPageGain" },
                    });
        }

        /// <summary>
        /// One band of the full-size view; the stored number serves only to build the key suffix.
        /// </summary>
        public class Band : ContainerViewModel, ILoadsInAssignerScope
        {
            private readonly int band;

            public Band(int band)
            {
                this.band = band;
                // Reset and In are assigned, left to right, before MultiSwitch is constructed, so
                // the array passed to it holds the new switches rather than nulls; that array
                // lists In before Reset.
                this.AddChildren(
                    this.Reset = new LedSwitchAssignerControlViewModel(),
                    this.In = new LedSwitchAssignerControlViewModel(),
                    this.MultiSwitch = new MultiSwitchViewModel(new[] { this.In, this.Reset }),
                    this.Gain = new SelectableRealAssignerControlData(),
                    this.Meter = new MeterViewModel { ShowOverload = false, MaxDisplayBars = 1 });
            }

            public LedSwitchAssignerControlViewModel In { get; private set; }
            public LedSwitchAssignerControlViewModel Reset { get; private set; }
            public MultiSwitchViewModel MultiSwitch { get; private set; }

            public SelectableRealAssignerControlData Gain { get; private set; }

            public MeterViewModel Meter { get; private set; }

            public void LoadInScope(AssignerScope assignerScope)
            {
                // For band 2 the suffix is ".Band2", giving keys such as "Reset.Band2" and
                // "Meter.Band2".
                var bandSuffix = ".Band" + this.band;

                // MultiSwitch is not given a key of its own; only the two switches it groups, the
                // gain control and the meter are bound.
                assignerScope.BuildAssignerControls(
                                        new Dictionary<IBuildsAssignerControl, string>
                                            {
                                                { this.Reset, "Reset" + bandSuffix },
                                                { this.In, "In" + bandSuffix },
                                                { this.Gain, "Gain" + bandSuffix },
                                                { this.Meter, "Meter" + bandSuffix },
                                            });
            }
        }
    }
}
