/*
 * Defines the view model for a bus compressor effect panel as a container of 25 child controls:
 * two LED switches for solo and external key, four real-valued knobs each with a label display,
 * fourteen LED switches for attack, release and ratio choices, and one compression meter. The
 * constructor creates every control once, stores it in its property and registers those same
 * instances as children through AddChildren. LoadInScope later hands the same instances, each
 * paired with a string name, to an assigner scope so it can build assigner controls for them. Each
 * property carries an Address attribute that ties it to one expanded label and two condensed
 * labels. EffectType and BusCompressorImage are fixed values that identify the effect and its
 * banner image.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.Effects.Dynamics
{
    /// <summary>
    /// The control properties have private setters and are assigned only in the constructor, so
    /// they are non-null and fixed for the object's lifetime. LoadInScope relies on this, because a
    /// null dictionary key would throw.
    /// </summary>
    public class BusCompViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Address takes an expanded label followed by two condensed labels. Here both condensed
        /// slots use the constant of the same name in EffectCondensedLabels.
        /// </summary>
        [Address(EffectExpandedLabels.BUSCOMPRESSORCOMPRESSIONGROUPSOLO,
            EffectCondensedLabels.BUSCOMPRESSORCOMPRESSIONGROUPSOLO, EffectCondensedLabels.BUSCOMPRESSORCOMPRESSIONGROUPSOLO)]
        public LedSwitchAssignerControlViewModel Solo { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORCOMPRESSIONGROUPUSEXTERNALKEY,
            EffectCondensedLabels.BUSCOMPRESSORCOMPRESSIONGROUPUSEXTERNALKEY, EffectCondensedLabels.BUSCOMPRESSORCOMPRESSIONGROUPUSEXTERNALKEY)]
        public LedSwitchAssignerControlViewModel UseExternalKey { get; private set; }

        /// <summary>
        /// For the four knobs and their labels (Mix, InputGain, Threshold, MakeUp), only the
        /// expanded label is bus-compressor-specific. Both condensed slots use generic EFFECT
        /// constants, and the de-esser's Threshold knob uses the same one.
        /// </summary>
        [Address(EffectExpandedLabels.BUSCOMPRESSORMIXKNOB,
            EffectCondensedLabels.EFFECTMIXKNOB, EffectCondensedLabels.EFFECTMIXKNOB)]
        public SelectableRealAssignerControlData Mix { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORMIXKNOBLABEL,
            EffectCondensedLabels.EFFECTMIXKNOBLABEL, EffectCondensedLabels.EFFECTMIXKNOBLABEL)]
        public LabelDisplayViewModel MixLabel { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORINPUTGAINKNOB,
            EffectCondensedLabels.EFFECTINPUTGAINKNOB, EffectCondensedLabels.EFFECTINPUTGAINKNOB)]
        public SelectableRealAssignerControlData InputGain { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORINPUTGAINKNOBLABEL,
            EffectCondensedLabels.EFFECTINPUTGAINKNOBLABEL, EffectCondensedLabels.EFFECTINPUTGAINKNOBLABEL)]
        public LabelDisplayViewModel InputGainLabel { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORTHRESHOLDKNOB,
            EffectCondensedLabels.EFFECTTHRESHOLDKNOB, EffectCondensedLabels.EFFECTTHRESHOLDKNOB)]
        public SelectableRealAssignerControlData Threshold { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORTHRESHOLDKNOBLABEL,
            EffectCondensedLabels.EFFECTTHRESHOLDKNOBLABEL, EffectCondensedLabels.EFFECTTHRESHOLDKNOBLABEL)]
        public LabelDisplayViewModel ThresholdLabel { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORMAKEUPGAINKNOB,
            EffectCondensedLabels.EFFECTMAKEUPGAINKNOB, EffectCondensedLabels.EFFECTMAKEUPGAINKNOB)]
        public SelectableRealAssignerControlData MakeUp { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORMAKEUPGAINKNOBLABEL,
            EffectCondensedLabels.EFFECTMAKEUPGAINKNOBLABEL, EffectCondensedLabels.EFFECTMAKEUPGAINKNOBLABEL)]
        public LabelDisplayViewModel MakeUpLabel { get; private set; }

        /// <summary>
        /// For the attack, release and ratio switches, the two condensed slots name different
        /// constants, a CONDENSE one and a LABEL one. Each of these switches therefore carries two
        /// distinct condensed labels.
        /// </summary>
        [Address(EffectExpandedLabels.BUSCOMPRESSORATTACKTHIRTYEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORATTACKTHIRTYCONDENSE, EffectCondensedLabels.BUSCOMPRESSORATTACKTHIRTYGAINKNOBLABEL)]
        public LedSwitchAssignerControlViewModel AttackThirtyMs { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORATTACKTENEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORATTACKTENCONDENSE, EffectCondensedLabels.BUSCOMPRESSORATTACKTENLABEL)]
        public LedSwitchAssignerControlViewModel AttackTenMs { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORATTACKTHREEEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORATTACKTHREECONDENSE, EffectCondensedLabels.BUSCOMPRESSORATTACKTHREELABEL)]
        public LedSwitchAssignerControlViewModel AttackThreeMs { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORATTACKONEEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORATTACKONECONDENSE, EffectCondensedLabels.BUSCOMPRESSORATTACKONELABEL)]
        public LedSwitchAssignerControlViewModel AttackOneMs { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORATTACKPOINTTHREEEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORATTACKPOINTTHREECONDENSE, EffectCondensedLabels.BUSCOMPRESSORATTACKPOINTTHREELABEL)]
        public LedSwitchAssignerControlViewModel AttackPointThreeMs { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORATTACKPOINTONEEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORATTACKPOINTONECONDENSE, EffectCondensedLabels.BUSCOMPRESSORATTACKPOINTONELABEL)]
        public LedSwitchAssignerControlViewModel AttackPointOneMs { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORRELEASEAUTOEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORRELEASEAUTOCONDENSE, EffectCondensedLabels.BUSCOMPRESSORRELEASEAUTOGAINLABEL)]
        public LedSwitchAssignerControlViewModel ReleaseAuto { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORRELEASEONEPOINTTWOEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORRELEASEONEPOINTTWOCONDENSE, EffectCondensedLabels.BUSCOMPRESSORRELEASEONEPOINTTWOLABEL)]
        public LedSwitchAssignerControlViewModel ReleaseOnePointTwoSec { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORRELEASEPOINTSIXEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORRELEASEPOINTSIXCONDENSE, EffectCondensedLabels.BUSCOMPRESSORRELEASEPOINTSIXLABEL)]
        public LedSwitchAssignerControlViewModel ReleasePointSixSec { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORRELEASEPOINTTHREEEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORRELEASEPOINTTHREECONDENSE, EffectCondensedLabels.BUSCOMPRESSORRELEASEPOINTTHREELABEL)]
        public LedSwitchAssignerControlViewModel ReleasePointThreeSec { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORRELEASEPOINTONEEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORRELEASEPOINTONECONDENSE, EffectCondensedLabels.BUSCOMPRESSORRELEASEPOINTONELABEL)]
        public LedSwitchAssignerControlViewModel ReleasePointOneSec { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORRATIOTWENTYEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORRATIOTWENTYCONDENSE, EffectCondensedLabels.BUSCOMPRESSORRATIOTWENTYLABEL)]
        public LedSwitchAssignerControlViewModel RatioTwenty { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORRATIOFOUREXPAND,
            EffectCondensedLabels.BUSCOMPRESSORRATIOFOURCONDENSE, EffectCondensedLabels.BUSCOMPRESSORRATIOFOURLABEL)]
        public LedSwitchAssignerControlViewModel RatioFour { get; private set; }

        [Address(EffectExpandedLabels.BUSCOMPRESSORRATIOTWOEXPAND,
            EffectCondensedLabels.BUSCOMPRESSORRATIOTWOCONDENSE, EffectCondensedLabels.BUSCOMPRESSORRATIOTWOLABEL)]
        public LedSwitchAssignerControlViewModel RatioTwo { get; private set; }

        /// <summary>
        /// The meter is a MeterViewModel rather than an assigner control type, yet it goes into
        /// both the children array and the LoadInScope dictionary. It must therefore convert to the
        /// framework ViewModel base and to IBuildsAssignerControl.
        /// </summary>
        [Address(EffectExpandedLabels.BUSCOMPRESSORCOMPRESSIONMETER,
            EffectCondensedLabels.EFFECTCOMPRESSIONMETER, EffectCondensedLabels.EFFECTCOMPRESSIONMETER)]
        public MeterViewModel CompressionMeter { get; private set; }

        /// <summary>
        /// The entries follow the same order as the property declarations and the LoadInScope
        /// dictionary. When adding a control, update all three in step: a property left out of this
        /// array is not added as a child here, and one left out of the dictionary is not passed to
        /// the assigner scope.
        /// </summary>
        public BusCompViewModel()
        {
            // Each assignment inside the array initializer yields the instance it just created.
            // The property and the child list therefore share one object, and state set through
            // the property is the state of the registered child.
            AddChildren(new PRIRORA.UIFramework.ViewModel[]
            {
                Solo = new LedSwitchAssignerControlViewModel(),
                UseExternalKey = new LedSwitchAssignerControlViewModel(),
                Mix = new SelectableRealAssignerControlData(),
                MixLabel = new LabelDisplayViewModel(),
                InputGain = new SelectableRealAssignerControlData(),
                InputGainLabel = new LabelDisplayViewModel(),
                Threshold = new SelectableRealAssignerControlData(),
                ThresholdLabel = new LabelDisplayViewModel(),
                MakeUp = new SelectableRealAssignerControlData(),
                MakeUpLabel = new LabelDisplayViewModel(),
                AttackThirtyMs = new LedSwitchAssignerControlViewModel(),
                AttackTenMs = new LedSwitchAssignerControlViewModel(),
                AttackThreeMs = new LedSwitchAssignerControlViewModel(),
                AttackOneMs = new LedSwitchAssignerControlViewModel(),
                AttackPointThreeMs = new LedSwitchAssignerControlViewModel(),
                AttackPointOneMs = new LedSwitchAssignerControlViewModel(),
                ReleaseAuto = new LedSwitchAssignerControlViewModel(),
                ReleaseOnePointTwoSec = new LedSwitchAssignerControlViewModel(),
                ReleasePointSixSec = new LedSwitchAssignerControlViewModel(),
                ReleasePointThreeSec = new LedSwitchAssignerControlViewModel(),
                ReleasePointOneSec = new LedSwitchAssignerControlViewModel(),
                RatioTwenty = new LedSwitchAssignerControlViewModel(),
                RatioFour = new LedSwitchAssignerControlViewModel(),
                RatioTwo = new LedSwitchAssignerControlViewModel(),
                CompressionMeter = new MeterViewModel()
            });
        }

        public EffectsRackType EffectType
        {
            // Constant, so every instance reports the same rack type whatever its control values
            // are.
            get { return EffectsRackType.BusCompressor; }
        }

        public string BusCompressorImage
        {
            // A fixed relative path with escaped backslash separators. Nothing here checks that
            // the file exists.
            get { return "Dynamics\\BusCompressor\\BusComp-57-Banner.png"; }
        }

        /// <summary>
        /// Can only be called after construction, and the constructor guarantees that all 25 keys
        /// are set. The scope receives the very instances that were registered as children.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // A new dictionary is built on every call, keyed by control instance. The names are
            // string literals that match the property names but are not produced by nameof, so
            // renaming a property leaves its key unchanged. A repeated control key would make the
            // dictionary initializer throw ArgumentException before BuildAssignerControls runs.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> {
                {Solo, "Solo"},  
                {UseExternalKey, "UseExternalKey"},  
                {Mix, "Mix"},  
                {MixLabel, "MixLabel"},  
                {InputGain, "InputGain"},  
                {InputGainLabel, "InputGainLabel"},  
                {Threshold, "Threshold"},  
                {ThresholdLabel, "ThresholdLabel"},  
                {MakeUp, "MakeUp"},  
                {MakeUpLabel, "MakeUpLabel"},  
                {AttackThirtyMs, "AttackThirtyMs"},  
                {AttackTenMs, "AttackTenMs"},  
                {AttackThreeMs, "AttackThreeMs"},  
                {AttackOneMs, "AttackOneMs"},  
                {AttackPointThreeMs, "AttackPointThreeMs"},  
                {AttackPointOneMs, "AttackPointOneMs"},  
                {ReleaseAuto, "ReleaseAuto"},  
                {ReleaseOnePointTwoSec, "ReleaseOnePointTwoSec"},  
                {ReleasePointSixSec, "ReleasePointSixSec"},  
                {ReleasePointThreeSec, "ReleasePointThreeSec"},  
                {ReleasePointOneSec, "ReleasePointOneSec"},  
                {RatioTwenty, "RatioTwenty"},  
                {RatioFour, "RatioFour"},  
                {RatioTwo, "RatioTwo"},  
                {CompressionMeter, "CompressionMeter"}  
            });
        }
    }
}
