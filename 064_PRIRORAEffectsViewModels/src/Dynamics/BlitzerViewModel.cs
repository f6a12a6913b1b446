using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Dynamics
{
    /// <summary>
    /// View model for the Blitzer compressor: its in switch, the nominal ratio (one switch per
    /// ratio, and a selector), the real-valued parameters with their read-outs, and its gain
    /// reduction, attack modulation and saturation meters. Written from its callers (the small
    /// screen's and the tablet's effects containers) and the group builders that name its controls;
    /// its four flags are the primary source expander's.
    /// </summary>
    public class BlitzerViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private static readonly Dictionary<BlitzerNominalRatio, string> s_ratioNames = new Dictionary<BlitzerNominalRatio, string>
        {
            { BlitzerNominalRatio.One, "RatioOne" },
            { BlitzerNominalRatio.OneFive, "RatioOneFive" },
            { BlitzerNominalRatio.Two, "RatioTwo" },
            { BlitzerNominalRatio.Three, "RatioThree" },
            { BlitzerNominalRatio.Four, "RatioFour" },
            { BlitzerNominalRatio.Six, "RatioSix" },
            { BlitzerNominalRatio.Eight, "RatioEight" },
            { BlitzerNominalRatio.Ten, "RatioTen" },
            { BlitzerNominalRatio.Twenty, "RatioTwenty" },
            { BlitzerNominalRatio.Blitz, "RatioBlitz" },
        };

        private static readonly string[] s_realNames =
        {
            "InputGain", "OutputGain", "Attack", "Release", "AttackMod", "Saturation",
            "HpfFreq", "BellFreq", "BellGain", "BellQ", "DryTrim", "WetMix"
        };

        private readonly bool _makeEnumVms;
        private readonly bool _makeEnumSwitchVms;
        private readonly bool _makeStringVms;

        private readonly Dictionary<string, SelectableRealAssignerControlData> _reals = new Dictionary<string, SelectableRealAssignerControlData>();
        private readonly Dictionary<string, ValueDisplayStringViewModel> _strings = new Dictionary<string, ValueDisplayStringViewModel>();
        private readonly Dictionary<BlitzerNominalRatio, LedSwitchAssignerControlViewModel> _ratioSwitches = new Dictionary<BlitzerNominalRatio, LedSwitchAssignerControlViewModel>();

        public BlitzerViewModel(bool makeEnumVms = true, bool makeEnumSwitchVms = true, bool makeStringVms = true, bool stringVmsInputTextIncludesUnits = true)
        {
            _makeEnumVms = makeEnumVms;
            _makeEnumSwitchVms = makeEnumSwitchVms;
            _makeStringVms = makeStringVms;

            AddChildren(InState = new LedSwitchAssignerControlViewModel(),
                        CompGainMeter = new MeterViewModel(),
                        AttackModMeter = new MeterViewModel(),
                        SaturationMeter = new MeterViewModel());

            foreach (string name in s_realNames)
            {
                AddChildren(_reals[name] = new SelectableRealAssignerControlData());
            }

            if (_makeEnumVms)
            {
                AddChildren(Ratio = new EnumAssignerControlViewModel<BlitzerNominalRatio>());
            }

            if (_makeEnumSwitchVms)
            {
                foreach (BlitzerNominalRatio ratio in s_ratioNames.Keys)
                {
                    AddChildren(_ratioSwitches[ratio] = new LedSwitchAssignerControlViewModel());
                }
            }

            if (_makeStringVms)
            {
                foreach (string name in s_realNames)
                {
                    AddChildren(_strings[name] = new ValueDisplayStringViewModel
                    {
                        InputTextIncludesUnits = stringVmsInputTextIncludesUnits
                    });
                }
            }
        }

        public EffectsRackType EffectType
        {
            get { return EffectsRackType.Blitzer; }
        }

        public LedSwitchAssignerControlViewModel InState { get; private set; }

        /// <summary>
        /// Null unless the enum view models were asked for.
        /// </summary>
        public EnumAssignerControlViewModel<BlitzerNominalRatio> Ratio { get; private set; }

        public MeterViewModel CompGainMeter { get; private set; }
        public MeterViewModel AttackModMeter { get; private set; }
        public MeterViewModel SaturationMeter { get; private set; }

        public SelectableRealAssignerControlData InputGain { get { return _reals["InputGain"]; } }
        public SelectableRealAssignerControlData OutputGain { get { return _reals["OutputGain"]; } }
        public SelectableRealAssignerControlData Attack { get { return _reals["Attack"]; } }
        public SelectableRealAssignerControlData Release { get { return _reals["Release"]; } }
        public SelectableRealAssignerControlData AttackMod { get { return _reals["AttackMod"]; } }
        public SelectableRealAssignerControlData Saturation { get { return _reals["Saturation"]; } }
        public SelectableRealAssignerControlData HpfFreq { get { return _reals["HpfFreq"]; } }
        public SelectableRealAssignerControlData BellFreq { get { return _reals["BellFreq"]; } }
        public SelectableRealAssignerControlData BellGain { get { return _reals["BellGain"]; } }
        public SelectableRealAssignerControlData BellQ { get { return _reals["BellQ"]; } }
        public SelectableRealAssignerControlData DryTrim { get { return _reals["DryTrim"]; } }
        public SelectableRealAssignerControlData WetMix { get { return _reals["WetMix"]; } }

        /// <summary>
        /// The switch of one nominal ratio; null unless the enum switches were asked for.
        /// </summary>
        public LedSwitchAssignerControlViewModel GetRatioSwitch(BlitzerNominalRatio ratio)
        {
            LedSwitchAssignerControlViewModel ratioSwitch;
            return _ratioSwitches.TryGetValue(ratio, out ratioSwitch) ? ratioSwitch : null;
        }

        /// <summary>
        /// The read-out of one real-valued parameter (by its control name, "InputGain", ...); null
        /// unless the read-outs were asked for.
        /// </summary>
        public ValueDisplayStringViewModel GetValueString(string parameterName)
        {
            ValueDisplayStringViewModel valueString;
            return _strings.TryGetValue(parameterName, out valueString) ? valueString : null;
        }

        /// <summary>
        /// Binds each control under the names the Blitzer's control groups list ("InState",
        /// "RatioOne", "InputGain", "InputGainStr", "Meter.CompGain", ...).
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);

            var controls = new Dictionary<IBuildsAssignerControl, string>
            {
                { InState, "InState" },
                { CompGainMeter, "Meter.CompGain" },
                { AttackModMeter, "Meter.AttackMod" },
                { SaturationMeter, "Meter.Saturation" },
            };
            foreach (var real in _reals)
            {
                controls.Add(real.Value, real.Key);
            }
            foreach (var ratioSwitch in _ratioSwitches)
            {
                controls.Add(ratioSwitch.Value, s_ratioNames[ratioSwitch.Key]);
            }
            foreach (var valueString in _strings)
            {
                controls.Add(valueString.Value, valueString.Key + "Str");
            }
            if (_makeEnumVms)
            {
                controls.Add(Ratio, "Ratio");
            }
            assignerScope.BuildAssignerControls(controls);
        }
    }
}
