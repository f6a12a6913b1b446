/*
 * Builds the small-screen SubSynth panel: four numbered bands plus global sub-gain and LF-boost
 * controls, each with a label display. Each band has in and reset switches, gain, centre-frequency
 * and bandwidth controls with labels, and a meter. The constructor creates every control once and
 * registers them as children. LoadInScope then passes the scope to the children and binds each
 * control to a string key. Band keys carry a ".Band<n>" suffix so the bands' identically named
 * controls get distinct keys, while the global keys have none.
 */
namespace PRIRORA.ViewModel.Effects.Other
{
    using System.Collections.Generic;
    using System.Linq;
    using NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;

    public class SubSynthSmallScreenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Number of bands to create; Enumerable.Range(1, bands) yields band numbers 1 to 4, which
        /// later become the key suffixes.
        /// </summary>
        private const int bands = 4;

        public SubSynthSmallScreenViewModel()
        {
            var bandNumbers = Enumerable.Range(1, bands);
            // ToArray runs the Select once, so the Band objects registered as children are the
            // same ones exposed through Bands; a deferred Select would build new Band objects on
            // every enumeration.
            Bands = bandNumbers.Select(bandNumber => new Band(bandNumber)).ToArray();

            // Bands come first in the child list, then the four global controls; each property is
            // assigned inside the array initializer, so it refers to the very instance that is
            // registered as a child.
            AddChildren(Bands.Concat<ViewModel>(new ViewModel[]
                                                {
                                                    this.SubGain = new RealAssignerControlViewModel(),
                                                    this.SubGainLabel = new LabelDisplayViewModel(),
                                                    this.LfBoost = new RealAssignerControlViewModel(),
                                                    this.LfBoostLabel = new LabelDisplayViewModel(),
                                                }));
        }

        /// <summary>
        /// Constant effect type that marks this panel as the SubSynth effect.
        /// </summary>
        public EffectsRackType EffectType { get { return EffectsRackType.SubSynth; } }

        public Band[] Bands { get; private set; }

        public RealAssignerControlViewModel SubGain { get; private set; }
        public LabelDisplayViewModel SubGainLabel { get; private set; }

        public RealAssignerControlViewModel LfBoost { get; private set; }
        public LabelDisplayViewModel LfBoostLabel { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The children are handed the scope first, and only then are this panel's own four
            // controls bound to their keys.
            LoadAllScopedChildren(assignerScope);

            // Keys are the control instances and values are unsuffixed names; each instance
            // appears once, since a duplicate key in a Dictionary initializer throws.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                    {
                          { this.SubGain, "SubGain" },
                          { this.SubGainLabel, "SubGainLabel" },
                          { this.LfBoost, "LfBoost" },
                          { this.LfBoostLabel, "LfBoostLabel" },
                    });
        }

        /// <summary>
        /// One band's controls; the stored band number is used only to build the key suffix in
        /// LoadInScope.
        /// </summary>
        public class Band : ContainerViewModel, ILoadsInAssignerScope
        {
            private readonly int band;

            /// <summary>
            /// The parent constructor passes 1-based numbers from 1 to 4.
            /// </summary>
            public Band(int band)
            {
                this.band = band;
                this.AddChildren(new ViewModel[]
                                 {
                                     this.In = new LedSwitchAssignerControlViewModel(),
                                     this.Reset = new LedSwitchAssignerControlViewModel(),
                                     this.Gain = new RealAssignerControlViewModel(),
                                     this.GainLabel = new LabelDisplayViewModel(),
                                     this.CentreFreq = new RealAssignerControlViewModel(),
                                     this.CentreFreqLabel = new LabelDisplayViewModel(),
                                     this.Bandwidth = new RealAssignerControlViewModel(),
                                     this.BandwidthLabel = new LabelDisplayViewModel(),
                                     this.Meter = new MeterViewModel() });
            }

            public LedSwitchAssignerControlViewModel In { get; private set; }
            public LedSwitchAssignerControlViewModel Reset { get; private set; }

            public RealAssignerControlViewModel Gain { get; private set; }
            public LabelDisplayViewModel GainLabel { get; private set; }

            public RealAssignerControlViewModel CentreFreq { get; private set; }
            public LabelDisplayViewModel CentreFreqLabel { get; private set; }

            public RealAssignerControlViewModel Bandwidth { get; private set; }
            public LabelDisplayViewModel BandwidthLabel { get; private set; }

            public MeterViewModel Meter { get; private set; }

            public void LoadInScope(AssignerScope assignerScope)
            {
                // For band 3 the suffix is ".Band3", so Gain binds to "Gain.Band3" and Meter to
                // "Meter.Band3".
                var bandSuffix = ".Band" + this.band;

                // All nine band controls, the meter included, are bound in a single call.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                        {
                                                            { this.In, "In" + bandSuffix },
                                                            { this.Reset, "Reset" + bandSuffix },
                                                            { this.Gain, "Gain" + bandSuffix },
                                                            { this.GainLabel, "GainLabel" + bandSuffix },
                                                            { this.CentreFreq, "CentreFreq" + bandSuffix },
                                                            { this.CentreFreqLabel, "CentreFreqLabel" + bandSuffix },
                                                            { this.Bandwidth, "Bandwidth" + bandSuffix },
                                                            { this.BandwidthLabel, "BandwidthLabel" + bandSuffix },
                                                            { this.Meter, "Meter" + bandSuffix },
                                                        });
            }
        }
    }
}
