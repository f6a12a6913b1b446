/*
 * Builds the view model for a bus compressor rack effect. The constructor creates every child
 * control, stores it in a readonly field or a privately set property, and registers it as a child
 * through one AddChildren call. The read-only properties expose those same instances for binding,
 * and LoadInScope later hands each one, paired with a string name, to an AssignerScope. Mix, input
 * gain, threshold, make-up and side-chain high-pass frequency each pair a selectable real control
 * with a label display, while attack, release and ratio choices are separate LED switches, one per
 * option. The constructor must run before LoadInScope, because the dictionary built there reads
 * the properties the constructor fills.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Dynamics
{
    /// <summary>
    /// As a ContainerViewModel its children are exactly the instances passed to AddChildren in the
    /// constructor, and it meets ILoadsInAssignerScope through LoadInScope below.
    /// </summary>
    public class BusCompViewModel
        : ContainerViewModel,
          ILoadsInAssignerScope
    {
        /// <summary>
        /// Every field is readonly and assigned only inside the constructor's AddChildren argument
        /// list, so each holds one instance for the object's whole lifetime and the matching
        /// property never returns a different control.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel solo;
        private readonly LedSwitchAssignerControlViewModel useExternalKey;
        private readonly SelectableRealAssignerControlData mix;
        private readonly LabelDisplayViewModel mixLabel;
        private readonly SelectableRealAssignerControlData inputGain;
        private readonly LabelDisplayViewModel inputGainLabel;
        private readonly SelectableRealAssignerControlData threshold;
        private readonly LabelDisplayViewModel thresholdLabel;
        private readonly SelectableRealAssignerControlData makeUp;
        private readonly LabelDisplayViewModel makeUpLabel;
        private readonly SelectableRealAssignerControlData scHpfFreq;
        private readonly LabelDisplayViewModel scHpfFreqLabel;
        /// <summary>
        /// The six attack times are six independent switch controls rather than one value, and each
        /// is registered under its own name in LoadInScope.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel attackThirtyMs;
        private readonly LedSwitchAssignerControlViewModel attackTenMs;
        private readonly LedSwitchAssignerControlViewModel attackThreeMs;
        private readonly LedSwitchAssignerControlViewModel attackOneMs;
        private readonly LedSwitchAssignerControlViewModel attackPointThreeMs;
        private readonly LedSwitchAssignerControlViewModel attackPointOneMs;
        /// <summary>
        /// Release has five switch controls, one of them Auto, each registered separately like the
        /// attack options.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel releaseAuto;
        private readonly LedSwitchAssignerControlViewModel releaseOnePointTwoSec;
        private readonly LedSwitchAssignerControlViewModel releasePointSixSec;
        private readonly LedSwitchAssignerControlViewModel releasePointThreeSec;
        private readonly LedSwitchAssignerControlViewModel releasePointOneSec;
        /// <summary>
        /// Ratio offers three switch controls, again one per option.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel ratioTwenty;
        private readonly LedSwitchAssignerControlViewModel ratioFour;
        private readonly LedSwitchAssignerControlViewModel ratioTwo;

        public BusCompViewModel()
        {
            // Each assignment expression both sets a field or property and yields the instance as
            // an AddChildren argument, so creation and registration happen in one step. The
            // argument order here differs from LoadInScope's list (ScHpfFreq comes after
            // CompressionMeter), so the two lists match by control, not by position. Adding a
            // control means a field, an entry here, a property and an entry in LoadInScope.
            AddChildren(
                solo = new LedSwitchAssignerControlViewModel(),
                useExternalKey = new LedSwitchAssignerControlViewModel(),
                mix = new SelectableRealAssignerControlData(),
                mixLabel = new LabelDisplayViewModel(),
                inputGain = new SelectableRealAssignerControlData(),
                inputGainLabel = new LabelDisplayViewModel(),
                threshold = new SelectableRealAssignerControlData(),
                thresholdLabel = new LabelDisplayViewModel(),
                makeUp = new SelectableRealAssignerControlData(),
                makeUpLabel = new LabelDisplayViewModel(),
                attackThirtyMs = new LedSwitchAssignerControlViewModel(),
                attackTenMs = new LedSwitchAssignerControlViewModel(),
                attackThreeMs = new LedSwitchAssignerControlViewModel(),
                attackOneMs = new LedSwitchAssignerControlViewModel(),
                attackPointThreeMs = new LedSwitchAssignerControlViewModel(),
                attackPointOneMs = new LedSwitchAssignerControlViewModel(),
                releaseAuto = new LedSwitchAssignerControlViewModel(),
                releaseOnePointTwoSec = new LedSwitchAssignerControlViewModel(),
                releasePointSixSec = new LedSwitchAssignerControlViewModel(),
                releasePointThreeSec = new LedSwitchAssignerControlViewModel(),
                releasePointOneSec = new LedSwitchAssignerControlViewModel(),
                ratioTwenty = new LedSwitchAssignerControlViewModel(),
                ratioFour = new LedSwitchAssignerControlViewModel(),
                ratioTwo = new LedSwitchAssignerControlViewModel(),
                CompressionMeter = new MeterViewModel(),
                scHpfFreq = new SelectableRealAssignerControlData(),
                scHpfFreqLabel = new LabelDisplayViewModel(),
                EffectIn = new LedSwitchAssignerControlViewModel());
        }

        #region Properties

        /// <summary>
        /// A constant per class, so every instance reports BusComp and nothing can change it.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.BusComp;

        /// <summary>
        /// A constant relative path with escaped backslash separators, so every instance points at
        /// the same banner image.
        /// </summary>
        public string SmallScreenImage => "Dynamics\\BusCompressor\\5_7SS_PRIRORA_BusComp_Banner_2019.png";

        /// <summary>
        /// Expression-bodied getters over the readonly fields, so bindings always read the
        /// instances created in the constructor.
        /// </summary>
        public LedSwitchAssignerControlViewModel Solo => solo;
        public LedSwitchAssignerControlViewModel UseExternalKey => useExternalKey;
        public SelectableRealAssignerControlData Mix => mix;
        public LabelDisplayViewModel MixLabel => mixLabel;
        public SelectableRealAssignerControlData InputGain => inputGain;
        public LabelDisplayViewModel InputGainLabel => inputGainLabel;
        public SelectableRealAssignerControlData Threshold => threshold;
        public LabelDisplayViewModel ThresholdLabel => thresholdLabel;
        public SelectableRealAssignerControlData MakeUp => makeUp;
        public LabelDisplayViewModel MakeUpLabel => makeUpLabel;
        public SelectableRealAssignerControlData ScHpfFreq => scHpfFreq;
        public LabelDisplayViewModel ScHpfFreqLabel => scHpfFreqLabel;
        public LedSwitchAssignerControlViewModel AttackThirtyMs => attackThirtyMs;
        public LedSwitchAssignerControlViewModel AttackTenMs => attackTenMs;
        public LedSwitchAssignerControlViewModel AttackThreeMs => attackThreeMs;
        public LedSwitchAssignerControlViewModel AttackOneMs => attackOneMs;
        public LedSwitchAssignerControlViewModel AttackPointThreeMs => attackPointThreeMs;
        public LedSwitchAssignerControlViewModel AttackPointOneMs => attackPointOneMs;
        public LedSwitchAssignerControlViewModel ReleaseAuto => releaseAuto;
        public LedSwitchAssignerControlViewModel ReleaseOnePointTwoSec => releaseOnePointTwoSec;
        public LedSwitchAssignerControlViewModel ReleasePointSixSec => releasePointSixSec;
        public LedSwitchAssignerControlViewModel ReleasePointThreeSec => releasePointThreeSec;
        public LedSwitchAssignerControlViewModel ReleasePointOneSec => releasePointOneSec;
        public LedSwitchAssignerControlViewModel RatioTwenty => ratioTwenty;
        public LedSwitchAssignerControlViewModel RatioFour => ratioFour;
        public LedSwitchAssignerControlViewModel RatioTwo => ratioTwo;
        /// <summary>
        /// EffectIn and CompressionMeter use private setters instead of backing fields. Since they
        /// are set only in the constructor, from outside they behave like the read-only properties
        /// above.
        /// </summary>
        public LedSwitchAssignerControlViewModel EffectIn { get; private set; }

        public MeterViewModel CompressionMeter { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Virtual so a derived view model can replace or extend the registration. An override that
        /// skips the base call registers none of these controls through this method.
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            // Every control created in the constructor appears once as a key, under a string equal
            // to its property name; renaming a property leaves these strings unchanged. A control
            // listed twice would make the collection initializer throw ArgumentException from
            // Dictionary.Add, and Dictionary documents no enumeration order, so the listing order
            // here carries no meaning.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Solo, "Solo" },
                { UseExternalKey, "UseExternalKey" },
                { Mix, "Mix" },
                { MixLabel, "MixLabel" },
                { InputGain, "InputGain" },
                { InputGainLabel, "InputGainLabel" },
                { Threshold, "Threshold" },
                { ThresholdLabel, "ThresholdLabel" },
                { MakeUp, "MakeUp" },
                { MakeUpLabel, "MakeUpLabel" },
                { AttackThirtyMs, "AttackThirtyMs" },
                { AttackTenMs, "AttackTenMs" },
                { AttackThreeMs, "AttackThreeMs" },
                { AttackOneMs, "AttackOneMs" },
                { AttackPointThreeMs, "AttackPointThreeMs" },
                { AttackPointOneMs, "AttackPointOneMs" },
                { ReleaseAuto, "ReleaseAuto" },
                { ReleaseOnePointTwoSec, "ReleaseOnePointTwoSec" },
                { ReleasePointSixSec, "ReleasePointSixSec" },
                { ReleasePointThreeSec, "ReleasePointThreeSec" },
                { ReleasePointOneSec, "ReleasePointOneSec" },
                { RatioTwenty, "RatioTwenty" },
                { RatioFour, "RatioFour" },
                { RatioTwo, "RatioTwo" },
                { ScHpfFreq, "ScHpfFreq" },
                { ScHpfFreqLabel, "ScHpfFreqLabel" },
                { CompressionMeter, "CompressionMeter" },
                { EffectIn, "EffectIn" }
            });
        }

        #endregion Methods
    }
}
