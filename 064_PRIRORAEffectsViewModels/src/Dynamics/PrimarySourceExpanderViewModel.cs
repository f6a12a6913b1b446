/*
 * Builds a view model for one effects-rack slot whose children are assigner controls: five
 * switches, six real-valued controls and four meters are always created, and three optional groups
 * (two enum selectors, seven single-option switches, six value-display strings) are created only
 * when their constructor flag is true. The constructor creates every child and registers it with
 * AddChildren. LoadInScope later loads the scoped children and passes each control to the scope
 * together with a fixed string name. The flags are kept in readonly fields so that LoadInScope
 * registers exactly the groups the constructor created. Properties for a group that was switched
 * off return null.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Dynamics
{
    public class PrimarySourceExpanderViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Every flag defaults to true, so a parameterless call builds all groups.
        /// stringVmsInputTextIncludesUnits is not stored. It is copied into each of the six string
        /// view models here and has no effect when makeStringVms is false.
        /// </summary>
        public PrimarySourceExpanderViewModel(bool makeEnumVms = true, bool makeEnumSwitchVms = true, bool makeStringVms = true, bool stringVmsInputTextIncludesUnits = true)
        {
            // These three flags are read again in LoadInScope. If they disagreed with what was
            // built here, a null field would become a Dictionary key there, and Dictionary throws
            // ArgumentNullException on a null key.
            _makeEnumVms = makeEnumVms;
            _makeEnumSwitchVms = makeEnumSwitchVms;
            _makeStringVms = makeStringVms;

            // Each field is assigned inside the argument list, so one statement both creates and
            // adds the 15 controls that exist in every configuration.
            AddChildren(_inState = new LedSwitchAssignerControlViewModel(),
                        _useExternalKey = new LedSwitchAssignerControlViewModel(),
                        _expanderSidechainSolo = new LedSwitchAssignerControlViewModel(),
                        _duckerOn = new LedSwitchAssignerControlViewModel(),
                        _duckerSidechainSolo = new LedSwitchAssignerControlViewModel(),
                        _duckerGain = new SelectableRealAssignerControlData(),
                        _extKeyDelay = new SelectableRealAssignerControlData(),
                        _threshold = new SelectableRealAssignerControlData(),
                        _depth = new SelectableRealAssignerControlData(),
                        _lpfFreq = new SelectableRealAssignerControlData(),
                        _hpfFreq = new SelectableRealAssignerControlData(),
                        _meterExpanderLevel = new MeterViewModel(),
                        _meterExpanderGain = new MeterViewModel(),
                        _meterDuckerLevel = new MeterViewModel(),
                        _meterDuckerGain = new MeterViewModel());

            // When this flag is false, _timeConstant and _detectorMode stay null and the
            // TimeConstant and DetectorMode properties return null.
            if (_makeEnumVms)
            {
                AddChildren(_timeConstant = new EnumAssignerControlViewModel<PrimarySourceExpanderTimeConstant>(),
                            _detectorMode = new EnumAssignerControlViewModel<PrimarySourceExpanderDetectorMode>());
            }
            // This group gives one switch per time-constant or detector-mode option. It is
            // independent of the enum group above, so both, either or neither may exist, depending
            // on the two flags.
            if (_makeEnumSwitchVms)
            {
                AddChildren(_timeConstSlowest = new LedSwitchAssignerControlViewModel(),
                            _timeConstSlow = new LedSwitchAssignerControlViewModel(),
                            _timeConstMedium = new LedSwitchAssignerControlViewModel(),
                            _timeConstFast = new LedSwitchAssignerControlViewModel(),
                            _timeConstFastest = new LedSwitchAssignerControlViewModel(),
                            _detectorModePeak = new LedSwitchAssignerControlViewModel(),
                            _detectorModeRms = new LedSwitchAssignerControlViewModel());
            }
            // Each string view model matches one of the six real-valued controls by name, and all
            // six get the same InputTextIncludesUnits setting from the constructor argument.
            if (_makeStringVms)
            {
                AddChildren(_duckerGainStr = new ValueDisplayStringViewModel
                            {
                                InputTextIncludesUnits = stringVmsInputTextIncludesUnits
                            },
                            _extKeyDelayStr = new ValueDisplayStringViewModel
                            {
                                InputTextIncludesUnits = stringVmsInputTextIncludesUnits
                            },
                            _thresholdStr = new ValueDisplayStringViewModel
                            {
                                InputTextIncludesUnits = stringVmsInputTextIncludesUnits
                            },
                            _depthStr = new ValueDisplayStringViewModel
                            {
                                InputTextIncludesUnits = stringVmsInputTextIncludesUnits
                            },
                            _lpfFreqStr = new ValueDisplayStringViewModel
                            {
                                InputTextIncludesUnits = stringVmsInputTextIncludesUnits
                            },
                            _hpfFreqStr = new ValueDisplayStringViewModel
                            {
                                InputTextIncludesUnits = stringVmsInputTextIncludesUnits
                            });
            }
        }

        /// <summary>
        /// The value is fixed and does not depend on which optional groups were built.
        /// </summary>
        public EffectsRackType EffectType
        {
            get { return EffectsRackType.PrimarySourceExpander; }
        }

        public LedSwitchAssignerControlViewModel InState
        {
            get { return _inState; }
        }

        public LedSwitchAssignerControlViewModel UseExternalKey
        {
            get { return _useExternalKey; }
        }

        public LedSwitchAssignerControlViewModel ExpanderSidechainSolo
        {
            get { return _expanderSidechainSolo; }
        }

        public LedSwitchAssignerControlViewModel DuckerOn
        {
            get { return _duckerOn; }
        }

        public LedSwitchAssignerControlViewModel DuckerSidechainSolo
        {
            get { return _duckerSidechainSolo; }
        }

        public SelectableRealAssignerControlData DuckerGain
        {
            get { return _duckerGain; }
        }

        public SelectableRealAssignerControlData ExtKeyDelay
        {
            get { return _extKeyDelay; }
        }

        public SelectableRealAssignerControlData Threshold
        {
            get { return _threshold; }
        }

        public SelectableRealAssignerControlData Depth
        {
            get { return _depth; }
        }

        public SelectableRealAssignerControlData LpfFreq
        {
            get { return _lpfFreq; }
        }

        public SelectableRealAssignerControlData HpfFreq
        {
            get { return _hpfFreq; }
        }

        /// <summary>
        /// Returns null unless makeEnumVms was true at construction. The same holds for
        /// DetectorMode.
        /// </summary>
        public EnumAssignerControlViewModel<PrimarySourceExpanderTimeConstant> TimeConstant
        {
            get { return _timeConstant; }
        }

        public EnumAssignerControlViewModel<PrimarySourceExpanderDetectorMode> DetectorMode
        {
            get { return _detectorMode; }
        }
        /// <summary>
        /// This property and the six switch properties after it return null unless
        /// makeEnumSwitchVms was true at construction.
        /// </summary>
        public LedSwitchAssignerControlViewModel TimeConstSlowest
        {
            get { return _timeConstSlowest; }
        }
        public LedSwitchAssignerControlViewModel TimeConstSlow
        {
            get { return _timeConstSlow; }
        }
        public LedSwitchAssignerControlViewModel TimeConstMedium
        {
            get { return _timeConstMedium; }
        }
        public LedSwitchAssignerControlViewModel TimeConstFast
        {
            get { return _timeConstFast; }
        }
        public LedSwitchAssignerControlViewModel TimeConstFastest
        {
            get { return _timeConstFastest; }
        }
        public LedSwitchAssignerControlViewModel DetectorModePeak
        {
            get { return _detectorModePeak; }
        }
        public LedSwitchAssignerControlViewModel DetectorModeRms
        {
            get { return _detectorModeRms; }
        }

        /// <summary>
        /// This property and the five string properties after it return null unless makeStringVms
        /// was true at construction.
        /// </summary>
        public ValueDisplayStringViewModel DuckerGainStr
        {
            get { return _duckerGainStr; }
        }
        public ValueDisplayStringViewModel ExtKeyDelayStr
        {
            get { return _extKeyDelayStr; }
        }
        public ValueDisplayStringViewModel ThresholdStr
        {
            get { return _thresholdStr; }
        }
        public ValueDisplayStringViewModel DepthStr
        {
            get { return _depthStr; }
        }
        public ValueDisplayStringViewModel LpfFreqStr
        {
            get { return _lpfFreqStr; }
        }
        public ValueDisplayStringViewModel HpfFreqStr
        {
            get { return _hpfFreqStr; }
        }

        /// <summary>
        /// The four meter properties never return null, because the meters are created whatever the
        /// flags are.
        /// </summary>
        public MeterViewModel MeterExpanderLevel
        {
            get { return _meterExpanderLevel; }
        }
        public MeterViewModel MeterExpanderGain
        {
            get { return _meterExpanderGain; }
        }
        public MeterViewModel MeterDuckerLevel
        {
            get { return _meterDuckerLevel; }
        }
        public MeterViewModel MeterDuckerGain
        {
            get { return _meterDuckerGain; }
        }

        /// <summary>
        /// Loads all scoped children first, then hands each control to the scope under a string
        /// name in up to four BuildAssignerControls calls. The always-present controls go first,
        /// then each optional group whose flag is set. The names are passed exactly as written, so
        /// anything that looks controls up by name must use these strings.
        /// </summary>
        public void LoadInScope(AssignerScope scope)
        {
            LoadAllScopedChildren(scope);
            // This map lists the 15 unconditional controls. Each key is a distinct instance, so
            // adding the entries cannot throw on a duplicate key.
            scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { InState, "InState" },
                { UseExternalKey, "UseExternalKey" },
                { ExpanderSidechainSolo, "ExpanderSidechainSolo" },
                { DuckerSidechainSolo, "DuckerSidechainSolo" },
                { DuckerOn, "DuckerOn" },

                { DuckerGain, "DuckerGain" },
                { ExtKeyDelay, "ExtKeyDelay" },
                { Threshold, "Threshold" },
                { Depth, "Depth" },
                { LpfFreq, "LpfFreq" },
                { HpfFreq, "HpfFreq" },

                { MeterExpanderLevel, "MeterExpanderLevel" },
                { MeterExpanderGain, "MeterExpanderGain" },
                { MeterDuckerLevel, "MeterDuckerLevel" },
                { MeterDuckerGain, "MeterDuckerGain" },
            });

            // The guard uses the same flag as the constructor, so _timeConstant and _detectorMode
            // are non-null whenever they are used as keys here.
            if (_makeEnumVms)
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { TimeConstant, "TimeConstant" },
                    { DetectorMode, "DetectorMode" },
                });
            }
            if (_makeEnumSwitchVms)
            {
                // These names use a dotted "Group.Option" form instead of the property names. For
                // example, DetectorModeRms is registered as "DetectorMode.RMS", with "RMS" in
                // capitals.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { TimeConstSlowest, "TimeConst.Slowest" },
                    { TimeConstSlow, "TimeConst.Slow" },
                    { TimeConstMedium, "TimeConst.Medium" },
                    { TimeConstFast, "TimeConst.Fast" },
                    { TimeConstFastest, "TimeConst.Fastest" },
                    { DetectorModePeak, "DetectorMode.Peak" },
                    { DetectorModeRms, "DetectorMode.RMS" },
                });
            }
            // The names here match the property names, each ending in "Str", just as the
            // real-valued controls are registered under their plain names.
            if (_makeStringVms)
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { DuckerGainStr, "DuckerGainStr" },
                    { ExtKeyDelayStr, "ExtKeyDelayStr" },
                    { ThresholdStr, "ThresholdStr" },
                    { DepthStr, "DepthStr" },
                    { LpfFreqStr, "LpfFreqStr" },
                    { HpfFreqStr, "HpfFreqStr" },
                });
            }
        }

        /// <summary>
        /// Fields from here to _hpfFreq are set in every configuration and are never null after the
        /// constructor.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel _inState;
        private readonly LedSwitchAssignerControlViewModel _useExternalKey;
        private readonly LedSwitchAssignerControlViewModel _expanderSidechainSolo;
        private readonly LedSwitchAssignerControlViewModel _duckerOn;
        private readonly LedSwitchAssignerControlViewModel _duckerSidechainSolo;
        private readonly SelectableRealAssignerControlData _duckerGain;
        private readonly SelectableRealAssignerControlData _extKeyDelay;
        private readonly SelectableRealAssignerControlData _threshold;
        private readonly SelectableRealAssignerControlData _depth;
        private readonly SelectableRealAssignerControlData _lpfFreq;
        private readonly SelectableRealAssignerControlData _hpfFreq;

        /// <summary>
        /// This flag decides both whether the two enum fields below are created and whether
        /// LoadInScope registers them.
        /// </summary>
        private readonly bool _makeEnumVms;
        private readonly EnumAssignerControlViewModel<PrimarySourceExpanderTimeConstant> _timeConstant;
        private readonly EnumAssignerControlViewModel<PrimarySourceExpanderDetectorMode> _detectorMode;

        /// <summary>
        /// This flag guards the seven switch fields below in the constructor and in LoadInScope
        /// alike.
        /// </summary>
        private readonly bool _makeEnumSwitchVms;
        private readonly LedSwitchAssignerControlViewModel _timeConstSlowest;
        private readonly LedSwitchAssignerControlViewModel _timeConstSlow;
        private readonly LedSwitchAssignerControlViewModel _timeConstMedium;
        private readonly LedSwitchAssignerControlViewModel _timeConstFast;
        private readonly LedSwitchAssignerControlViewModel _timeConstFastest;
        private readonly LedSwitchAssignerControlViewModel _detectorModePeak;
        private readonly LedSwitchAssignerControlViewModel _detectorModeRms;

        /// <summary>
        /// This flag guards the six string fields below. Their units setting is fixed at
        /// construction.
        /// </summary>
        private readonly bool _makeStringVms;
        private readonly ValueDisplayStringViewModel _duckerGainStr;
        private readonly ValueDisplayStringViewModel _extKeyDelayStr;
        private readonly ValueDisplayStringViewModel _thresholdStr;
        private readonly ValueDisplayStringViewModel _depthStr;
        private readonly ValueDisplayStringViewModel _lpfFreqStr;
        private readonly ValueDisplayStringViewModel _hpfFreqStr;

        /// <summary>
        /// Meters are set in every configuration and are registered by the unconditional map in
        /// LoadInScope.
        /// </summary>
        private readonly MeterViewModel _meterExpanderLevel;
        private readonly MeterViewModel _meterExpanderGain;
        private readonly MeterViewModel _meterDuckerLevel;
        private readonly MeterViewModel _meterDuckerGain;
    }
}
