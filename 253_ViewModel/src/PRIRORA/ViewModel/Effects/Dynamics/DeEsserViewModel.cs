/*
 * Defines the view model for a de-esser effect panel with ten child controls: three real-valued
 * knobs, six LED switches for compression mode, filter type, side-chain solo and external key, and
 * an attenuation meter. The constructor creates each control, keeps it in its property and
 * registers it through AddChildren. LoadInScope passes the same ten instances, each with a string
 * name, to the assigner scope. EffectType fixes the rack type to DeEsser.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.Effects.Dynamics
{
    /// <summary>
    /// The setters are private and assigned only in the constructor, so every control is non-null
    /// by the time LoadInScope uses it as a dictionary key.
    /// </summary>
    public class DeEsserViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Unlike the bus compressor, these knobs have no paired label display. Both condensed
        /// label slots use generic EFFECT constants.
        /// </summary>
        [Address(EffectExpandedLabels.DEESSERTHRESHOLDKNOB,
            EffectCondensedLabels.EFFECTTHRESHOLDKNOB, EffectCondensedLabels.EFFECTTHRESHOLDKNOB)]
        public SelectableRealAssignerControlData Threshold { get; private set; }

        [Address(EffectExpandedLabels.DEESSERRATIOKNOB,
            EffectCondensedLabels.EFFECTRATIOKNOB, EffectCondensedLabels.EFFECTRATIOKNOB)]
        public SelectableRealAssignerControlData Ratio { get; private set; }

        [Address(EffectExpandedLabels.DEESSERFREQKNOB,
            EffectCondensedLabels.EFFECTFREQKNOB, EffectCondensedLabels.EFFECTFREQKNOB)]
        public SelectableRealAssignerControlData Freq { get; private set; }

        /// <summary>
        /// The mode and filter switches come in pairs, and in each one the two condensed slots name
        /// different constants.
        /// </summary>
        [Address(EffectExpandedLabels.DEESSERCOMPMODEBANDEXPAND,
            EffectCondensedLabels.DEESSERCOMPMODEBANDCONDENSE, EffectCondensedLabels.DEESSERCOMPMODEBANDGAINLABEL)]
        public LedSwitchAssignerControlViewModel CompModeBandSplit { get; private set; }

        [Address(EffectExpandedLabels.DEESSERCOMPMODEBROADEXPAND,
            EffectCondensedLabels.DEESSERCOMPMODEBROADCONDENSE, EffectCondensedLabels.DEESSERCOMPMODEBROADTYLABEL)]
        public LedSwitchAssignerControlViewModel CompModeBroadBand { get; private set; }

        [Address(EffectExpandedLabels.DEESSERFILTERHIGHPASSEXPAND,
            EffectCondensedLabels.DEESSERFILTERHIGHPASSCONDENSE, EffectCondensedLabels.DEESSERFILTERHIGHPASSLABEL)]
        public LedSwitchAssignerControlViewModel FilterTypeHighPass { get; private set; }

        [Address(EffectExpandedLabels.DEESSERFILTERBANDPASSEXPAND,
            EffectCondensedLabels.DEESSERFILTERBANDPASSCONDENSE, EffectCondensedLabels.DEESSERFILTERBANDPASSGAINLABEL)]
        public LedSwitchAssignerControlViewModel FilterTypeBandPass { get; private set; }

        /// <summary>
        /// The property is SideChainSolo, but its third Address argument is a NAME constant, and
        /// LoadInScope registers it under the plain key "Solo".
        /// </summary>
        [Address(EffectExpandedLabels.DEESSERCOMPRESSIONGROUPSOLO,
            EffectCondensedLabels.DEESSERCOMPRESSIONGROUPSOLO, EffectCondensedLabels.DEESSERCOMPRESSIONGROUPSOLONAME)]
        public LedSwitchAssignerControlViewModel SideChainSolo { get; private set; }

        [Address(EffectExpandedLabels.DEESSERCOMPRESSIONGROUPUSEXTERNALKEY,
            EffectCondensedLabels.DEESSERCOMPRESSIONGROUPUSEXTERNALKEY, EffectCondensedLabels.DEESSERCOMPRESSIONGROUPUSEXTERNALKEYNAME)]
        public LedSwitchAssignerControlViewModel UseExternalKey { get; private set; }

        [Address(EffectExpandedLabels.DEESSERATTENUATIONMETER, EffectCondensedLabels.EFFECTATTENUATIONMETER, 
            EffectCondensedLabels.EFFECTATTENUATIONMETER)]
        public MeterViewModel AttenuationMeter { get; private set; }

        public DeEsserViewModel()
        {
            // Each assignment returns the new instance, so the property and the registered child
            // are one object. When adding a control, keep this array, the property list and the
            // LoadInScope dictionary in step.
            AddChildren(new PRIRORA.UIFramework.ViewModel[]
            {
                Threshold = new SelectableRealAssignerControlData(),
                Ratio = new SelectableRealAssignerControlData(),
                Freq = new SelectableRealAssignerControlData(),
                CompModeBandSplit = new LedSwitchAssignerControlViewModel(),
                CompModeBroadBand = new LedSwitchAssignerControlViewModel(),
                FilterTypeHighPass = new LedSwitchAssignerControlViewModel(),
                FilterTypeBandPass = new LedSwitchAssignerControlViewModel(),
                SideChainSolo = new LedSwitchAssignerControlViewModel(),
                UseExternalKey = new LedSwitchAssignerControlViewModel(),
                AttenuationMeter = new MeterViewModel()
            });
        }

        public EffectsRackType EffectType
        {
            // Constant, so every instance reports DeEsser.
            get { return EffectsRackType.DeEsser; }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Several names differ from the property names: CompModeBandSplit becomes "BandSplit",
            // FilterTypeHighPass becomes "HighPass" and SideChainSolo becomes "Solo". The name
            // given to the scope therefore cannot be derived from the property name. A repeated
            // key throws before the scope is called.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> {
                {Threshold, "Threshold"},  
                {Ratio, "Ratio"},  
                {Freq, "Freq"},  
                {CompModeBandSplit, "BandSplit"},  
                {CompModeBroadBand, "BroadBand"},  
                {FilterTypeHighPass, "HighPass"},  
                {FilterTypeBandPass, "BandPass"},  
                {SideChainSolo, "Solo"},  
                {UseExternalKey, "UseExternalKey"},  
                {AttenuationMeter, "AttenuationMeter"}  
            });
        }
    }
}
