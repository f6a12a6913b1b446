/*
 * Builds the view model tree for the full SubSynth screen: four numbered Band children, shared
 * SubGain and LfBoost controls, and a frequency page. The page is made of a FreqPageView switch,
 * one band-select switch per band, and FreqPageCentreFreq, FreqPageBandwidth and FreqPageGain
 * controls. Each Band holds In, Reset, a MultiSwitch over both, Gain and a Meter. The constructor
 * creates every control and registers each child one at a time. LoadInScope loads scoped children
 * first, then names the band-select switches by their 1-based band number through
 * GetFreqPageBandSelect, then names the remaining top-level controls.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Other
{
    public class SubSynthViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private const int NumBands = 4;

        /// <summary>
        /// Shared 1..NumBands sequence; enumerating this Range again yields the same 1, 2, 3, 4
        /// every time, so the constructor and LoadInScope agree on band numbers and select-switch
        /// positions.
        /// </summary>
        private static readonly IEnumerable<int> s_bandEnumeration = Enumerable.Range(1, NumBands);

        private Band[] _bands;
        private SelectableRealAssignerControlData _subGain;
        private SelectableRealAssignerControlData _lfBoost;
        private LedSwitchAssignerControlViewModel _freqPageView;
        private LedSwitchAssignerControlViewModel[] _freqPageBandSelects;
        private SelectableRealAssignerControlData _freqPageCentreFreq;
        private SelectableRealAssignerControlData _freqPageBandwidth;
        private SelectableRealAssignerControlData _freqPageGain;

        public SubSynthViewModel()
        {
            // Band numbers 1 to 4, the same values later used to name the select switches.
            Bands = s_bandEnumeration.Select(band => new Band(band)).ToArray();

            // One select switch per band; the band number is ignored here, and position i later
            // receives the name for band i + 1 in LoadInScope.
            FreqPageBandSelect = s_bandEnumeration.Select(band => new LedSwitchAssignerControlViewModel()).ToArray();

            // The trailing array is built, with its properties set, before the loop starts.
            // Children are registered in this order: bands, select switches, then SubGain,
            // LfBoost, FreqPageView, FreqPageCentreFreq, FreqPageBandwidth and FreqPageGain.
            foreach(var viewModel in Bands.Concat<UIFramework.ViewModel>(FreqPageBandSelect).Concat<UIFramework.ViewModel>(new UIFramework.ViewModel[] {
                                                                                                            SubGain = new SelectableRealAssignerControlData(),
                                                                                                            LfBoost = new SelectableRealAssignerControlData(),
                                                                                                            FreqPageView = new LedSwitchAssignerControlViewModel(),
                                                                                                            FreqPageCentreFreq = new SelectableRealAssignerControlData(),
                                                                                                            FreqPageBandwidth = new SelectableRealAssignerControlData(),
                                                                                                            FreqPageGain = new SelectableRealAssignerControlData()
                                                                                                        })) 
            {
                // Each child is passed in its own single-element ViewModel array, so there is one
                // AddChildren call per view model.
                AddChildren(new[] { viewModel });
            }
        }

        public EffectsRackType EffectType => EffectsRackType.SubSynth;

        public Band[] Bands
        {
            get => _bands;
            private set => _bands = value;
        }

        public SelectableRealAssignerControlData SubGain
        {
            get => _subGain;
            private set => _subGain = value;
        }

        public SelectableRealAssignerControlData LfBoost
        {
            get => _lfBoost;
            private set => _lfBoost = value;
        }

        public LedSwitchAssignerControlViewModel FreqPageView
        {
            get => _freqPageView;
            private set => _freqPageView = value;
        }

        /// <summary>
        /// Indexed 0..NumBands-1 for bands 1..NumBands; GetFreqPageBandSelect relies on this offset
        /// of one.
        /// </summary>
        public LedSwitchAssignerControlViewModel[] FreqPageBandSelect
        {
            get => _freqPageBandSelects;
            private set => _freqPageBandSelects = value;
        }

        public SelectableRealAssignerControlData FreqPageCentreFreq
        {
            get => _freqPageCentreFreq;
            private set => _freqPageCentreFreq = value;
        }

        public SelectableRealAssignerControlData FreqPageBandwidth
        {
            get => _freqPageBandwidth;
            private set => _freqPageBandwidth = value;
        }

        public SelectableRealAssignerControlData FreqPageGain
        {
            get => _freqPageGain;
            private set => _freqPageGain = value;
        }

        /// <summary>
        /// Runs in a fixed order: scoped children first, then the NumBands band-select switches,
        /// then the six remaining top-level controls, across separate BuildAssignerControls calls.
        /// The Bands are not named here, and this method does not call Band.LoadInScope directly.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);

            assignerScope.BuildAssignerControls
            (
                s_bandEnumeration.ToDictionary<int, IBuildsAssignerControl, string>(GetFreqPageBandSelect,
                                               band => "FreqPageSelectBand" + band.ToString())
            );

            assignerScope.BuildAssignerControls
                (
                 new Dictionary<IBuildsAssignerControl, string>
                     {
                         { SubGain, "SubGain" },
                         { LfBoost, "LfBoost" },
                         { FreqPageView, "FreqPageView" },
                         { FreqPageCentreFreq, "FreqPageCentreFreq" },
                         { FreqPageBandwidth, "FreqPageBandwidth" },
                         { FreqPageGain, "FreqPageGain" }
                     }
                );
        }

        /// <summary>
        /// Converts a 1-based band number to an array index; band 1 gives index 0, and a number
        /// outside 1..NumBands throws IndexOutOfRangeException.
        /// </summary>
        private IBuildsAssignerControl GetFreqPageBandSelect(int band)
        {
            return FreqPageBandSelect[band - 1];
        }

        /// <summary>
        /// One numbered band of the full screen; its number only shapes the names built in
        /// LoadInScope.
        /// </summary>
        public class Band : ContainerViewModel, ILoadsInAssignerScope
        {
            private readonly int _band;

            private LedSwitchAssignerControlViewModel _in;
            private LedSwitchAssignerControlViewModel _reset;
            private MultiSwitchViewModel _multiSwitch;
            private MeterViewModel _meter;
            private SelectableRealAssignerControlData _gain;

            public Band(int band)
            {
                _band = band;

                // Reset and In must be assigned before MultiSwitch in this initializer, because
                // new[] {In, Reset} reads the properties as that array is built; if they were
                // moved after it, MultiSwitch would receive two nulls. The meter is set up through
                // its object initializer with ShowOverload false and MaxDisplayBars 1.
                AddChildren(new UIFramework.ViewModel[]
                                {
                                    Reset = new LedSwitchAssignerControlViewModel(),
                                    In = new LedSwitchAssignerControlViewModel(),
                                    MultiSwitch = new MultiSwitchViewModel(new[] {In, Reset}),
                                    Gain = new SelectableRealAssignerControlData(),
                                    Meter = new MeterViewModel() {ShowOverload = false, MaxDisplayBars = 1},
                                });
            }

            public LedSwitchAssignerControlViewModel In
            {
                get => _in;
                private set => _in = value;
            }

            public LedSwitchAssignerControlViewModel Reset
            {
                get => _reset;
                private set => _reset = value;
            }

            public MultiSwitchViewModel MultiSwitch
            {
                get => _multiSwitch;
                private set => _multiSwitch = value;
            }

            public SelectableRealAssignerControlData Gain
            {
                get => _gain;
                private set => _gain = value;
            }

            public MeterViewModel Meter
            {
                get => _meter;
                private set => _meter = value;
            }

            /// <summary>
            /// Names Reset, In, Gain and Meter with the band suffix, for example "Gain.Band4" for
            /// band 4. MultiSwitch gets no name here; only the two switches it was built from are
            /// named.
            /// </summary>
            public void LoadInScope(AssignerScope assignerScope)
            {
                var suffix = ".Band" + _band;

                assignerScope.BuildAssignerControls
                    (
                     new Dictionary<IBuildsAssignerControl, string>
                         {
                             { Reset, "Reset" + suffix },
                             { In, "In" + suffix },
                             { Gain, "Gain" + suffix },
                             { Meter, "Meter" + suffix},
                         }
                    );
            }
        }
    }
}
