/*
 * Builds the small-screen view model for a de-esser. The constructor creates each control, stores
 * it in a privately set auto-property and registers it with AddChildren, and LoadInScope then
 * passes every one to an AssignerScope under a string name. Threshold, ratio and frequency each
 * pair a plain real control with a label display. Compression mode and filter type are each two
 * LED switches, with further switches for side-chain solo and external key and one attenuation
 * meter.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Dynamics
{
    public class DeEsserSmallScreenViewModel
        : ContainerViewModel,
          ILoadsInAssignerScope
    {
        public DeEsserSmallScreenViewModel()
        {
            // Assignments inside the argument list set each property and register it in one call.
            // Properties are set only here, so every one is non-null by the time LoadInScope reads
            // them.
            AddChildren(
                Threshold = new RealAssignerControlViewModel(),
                ThresholdDisplay = new LabelDisplayViewModel(),
                Ratio = new RealAssignerControlViewModel(),
                RatioDisplay = new LabelDisplayViewModel(),
                Freq = new RealAssignerControlViewModel(),
                FreqDisplay = new LabelDisplayViewModel(),
                CompModeBandSplit = new LedSwitchAssignerControlViewModel(),
                CompModeBroadBand = new LedSwitchAssignerControlViewModel(),
                FilterTypeHighPass = new LedSwitchAssignerControlViewModel(),
                FilterTypeBandPass = new LedSwitchAssignerControlViewModel(),
                SideChainSolo = new LedSwitchAssignerControlViewModel(),
                UseExternalKey = new LedSwitchAssignerControlViewModel(),
                AttenuationMeter = new MeterViewModel());
        }

        #region Properties

        public EffectsRackType EffectType => EffectsRackType.DeEsser;

        /// <summary>
        /// A constant relative image path with escaped backslashes, the same for every instance.
        /// </summary>
        public string DeEsserImage => "Dynamics\\DeEsser\\DeEsser-57.png";

        public RealAssignerControlViewModel Threshold { get; private set; }

        public RealAssignerControlViewModel Ratio { get; private set; }

        public RealAssignerControlViewModel Freq { get; private set; }

        public LabelDisplayViewModel ThresholdDisplay { get; private set; }

        public LabelDisplayViewModel RatioDisplay { get; private set; }

        public LabelDisplayViewModel FreqDisplay { get; private set; }

        /// <summary>
        /// Band-split and broad-band are two separate switch controls rather than one mode value,
        /// and the two filter types below follow the same pattern.
        /// </summary>
        public LedSwitchAssignerControlViewModel CompModeBandSplit { get; private set; }

        public LedSwitchAssignerControlViewModel CompModeBroadBand { get; private set; }

        public LedSwitchAssignerControlViewModel FilterTypeHighPass { get; private set; }

        public LedSwitchAssignerControlViewModel FilterTypeBandPass { get; private set; }

        public LedSwitchAssignerControlViewModel SideChainSolo { get; private set; }

        public LedSwitchAssignerControlViewModel UseExternalKey { get; private set; }

        public MeterViewModel AttenuationMeter { get; private set; }

        #endregion Properties

        #region Methods

        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            // Several names differ from their property names: CompModeBandSplit goes in as
            // "Split", FilterTypeHighPass as "HP" and SideChainSolo as "SideChainSoloButton". The
            // scope therefore receives whatever these strings say; renaming a property changes
            // nothing here, while editing a string changes the name passed on. As with any
            // Dictionary initializer, a duplicate key would throw ArgumentException.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Threshold, "Threshold" },
                { ThresholdDisplay, "ThresholdDisplay" },
                { Ratio, "Ratio" },
                { RatioDisplay, "RatioDisplay" },
                { Freq, "Freq" },
                { FreqDisplay, "FreqDisplay" },
                { CompModeBandSplit, "Split" },
                { CompModeBroadBand, "Broad" },
                { FilterTypeHighPass, "HP" },
                { FilterTypeBandPass, "BP" },
                { SideChainSolo, "SideChainSoloButton" },
                { UseExternalKey, "UseExternalKeyButton" },
                { AttenuationMeter, "AttenuationMeter" }
            });

        }

        #endregion Methods
    }
}
