/*
 * Builds the view model tree for a compact SubSynth screen: four numbered Band children plus
 * top-level SubGain, SubGainLabel, LfBoost and LfBoostLabel controls. Each Band has In and Reset
 * switches, Gain, CentreFreq and Bandwidth controls with their labels, and a Meter. The
 * constructor creates every control once and registers it as a child. LoadInScope then loads the
 * scoped children first and afterwards passes the top-level controls to the assigner scope under
 * fixed names. Each Band names its own controls with a ".Band<n>" suffix, which keeps the four
 * sets apart within one scope.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Other
{
    public class SubSynthSmallScreenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Band count; the constructor numbers bands from 1 up to this value, so 4 yields Band(1)
        /// through Band(4).
        /// </summary>
        private const int NumBands = 4;

        private Band[] _bands;
        private RealAssignerControlViewModel _subGain;
        private LabelDisplayViewModel _subGainLabel;
        private RealAssignerControlViewModel _lfBoost;
        private LabelDisplayViewModel _lfBoostLabel;

        public SubSynthSmallScreenViewModel()
        {
            // Enumerable.Range(1, NumBands) yields 1, 2, 3 and 4, so band numbers are 1-based and
            // feed each Band's name suffix; for example, Band(3) later builds "Gain.Band3".
            Bands = Enumerable.Range(1, NumBands).Select(band => new Band(band)).ToArray();

            // The property assignments inside the array initializer run before AddChildren, so
            // each property already holds its instance when it is registered. Children are added
            // in this order: the four bands, then SubGain, SubGainLabel, LfBoost and LfBoostLabel.
            AddChildren(Bands
                            .Concat<UIFramework.ViewModel>(new UIFramework.ViewModel[] {
                                                                   SubGain = new RealAssignerControlViewModel(),
                                                                   SubGainLabel = new LabelDisplayViewModel(),
                                                                   LfBoost = new RealAssignerControlViewModel(),
                                                                   LfBoostLabel = new LabelDisplayViewModel()
                                                               })
            );
        }

        /// <summary>
        /// Constant rack type for this screen, the same value that SubSynthViewModel reports.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.SubSynth;

        /// <summary>
        /// Set only in the constructor; the array has NumBands entries, and index i holds the band
        /// numbered i + 1.
        /// </summary>
        public Band[] Bands
        {
            get => _bands;
            private set => _bands = value;
        }

        public RealAssignerControlViewModel SubGain
        {
            get => _subGain;
            private set => _subGain = value;
        }

        public LabelDisplayViewModel SubGainLabel
        {
            get => _subGainLabel;
            private set => _subGainLabel = value;
        }

        public RealAssignerControlViewModel LfBoost
        {
            get => _lfBoost;
            private set => _lfBoost = value;
        }

        public LabelDisplayViewModel LfBoostLabel
        {
            get => _lfBoostLabel;
            private set => _lfBoostLabel = value;
        }

        /// <summary>
        /// Virtual, so a subclass can extend the loading. Scoped children are loaded first, and
        /// then the four top-level controls are passed to BuildAssignerControls, keyed by instance.
        /// Nothing here calls Band.LoadInScope directly; the bands are reachable only as children
        /// added in the constructor.
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);

            // Each key is a distinct control instance, so the dictionary initializer cannot meet a
            // duplicate key; the string is the name the control is built under.
            assignerScope.BuildAssignerControls
                (
                 new Dictionary<IBuildsAssignerControl, string>
                     {
                         { SubGain, "SubGain" },
                         { SubGainLabel, "SubGainLabel" },
                         { LfBoost, "LfBoost" },
                         { LfBoostLabel, "LfBoostLabel" },
                     }
                );
        }

        /// <summary>
        /// One numbered band of the small screen; its number comes from the outer constructor and
        /// only affects the names given to its controls.
        /// </summary>
        public class Band : ContainerViewModel, ILoadsInAssignerScope
        {
            /// <summary>
            /// 1-based band number, used only to form the ".Band&lt;n&gt;" suffix in LoadInScope.
            /// </summary>
            private readonly int _band;

            private LedSwitchAssignerControlViewModel _in;
            private LedSwitchAssignerControlViewModel _reset;
            private RealAssignerControlViewModel _gain;
            private LabelDisplayViewModel _gainLabel;
            private RealAssignerControlViewModel _centreFreq;
            private LabelDisplayViewModel _centreFreqLabel;
            private RealAssignerControlViewModel _bandwidth;
            private LabelDisplayViewModel _bandwidthLabel;
            private MeterViewModel _meter;

            public Band(int band)
            {
                _band = band;

                // Creates all nine controls and registers them as children in one call; the
                // properties are set as the array is built, so they are non-null once the
                // constructor returns.
                AddChildren(new UIFramework.ViewModel[]
                                {
                                    In = new LedSwitchAssignerControlViewModel(),
                                    Reset = new LedSwitchAssignerControlViewModel(),
                                    Gain = new RealAssignerControlViewModel(),
                                    GainLabel = new LabelDisplayViewModel(),
                                    CentreFreq = new RealAssignerControlViewModel(),
                                    CentreFreqLabel = new LabelDisplayViewModel(),
                                    Bandwidth = new RealAssignerControlViewModel(),
                                    BandwidthLabel = new LabelDisplayViewModel(),
                                    Meter = new MeterViewModel()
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

            public RealAssignerControlViewModel Gain
            {
                get => _gain;
                private set => _gain = value;
            }

            public LabelDisplayViewModel GainLabel
            {
                get => _gainLabel;
                private set => _gainLabel = value;
            }

            public RealAssignerControlViewModel CentreFreq
            {
                get => _centreFreq;
                private set => _centreFreq = value;
            }

            public LabelDisplayViewModel CentreFreqLabel
            {
                get => _centreFreqLabel;
                private set => _centreFreqLabel = value;
            }

            public RealAssignerControlViewModel Bandwidth
            {
                get => _bandwidth;
                private set => _bandwidth = value;
            }

            public LabelDisplayViewModel BandwidthLabel
            {
                get => _bandwidthLabel;
                private set => _bandwidthLabel = value;
            }

            public MeterViewModel Meter
            {
                get => _meter;
                private set => _meter = value;
            }

            /// <summary>
            /// Builds every control of the band under its base name plus the band suffix; for band
            /// 2 the names run from "In.Band2" and "Reset.Band2" through "Meter.Band2". Unlike the
            /// outer LoadInScope, this method loads no children of its own first.
            /// </summary>
            public void LoadInScope(AssignerScope assignerScope)
            {
                var suffix = ".Band" + _band;

                assignerScope.BuildAssignerControls
                    (
                     new Dictionary<IBuildsAssignerControl, string>
                         {
                             { In, "In" + suffix },
                             { Reset, "Reset" + suffix },
                             { Gain, "Gain" + suffix },
                             { GainLabel, "GainLabel" + suffix },
                             { CentreFreq, "CentreFreq" + suffix },
                             { CentreFreqLabel, "CentreFreqLabel" + suffix },
                             { Bandwidth, "Bandwidth" + suffix },
                             { BandwidthLabel, "BandwidthLabel" + suffix },
                             { Meter, "Meter" + suffix },
                         }
                    );
            }
        }
    }
}
