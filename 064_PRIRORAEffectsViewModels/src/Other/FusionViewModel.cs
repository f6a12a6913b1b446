using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Other
{
    /// <summary>
    /// View model for the Fusion, a chain of six stages (HPF, vintage drive, Violet EQ, HF
    /// compressor, stereo image, transformer) in the order its processing order control shows.
    /// Written from its caller (the tablet's Fusion view model) and the Fusion's control group,
    /// which names its controls: each stage's switches, its real-valued parameters with their
    /// "Str" read-outs, and its level meters.
    /// </summary>
    public class FusionViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private static readonly string[] s_switchNames =
        {
            "HpfInState", "HpfFreqOff", "HpfFreq30", "HpfFreq40", "HpfFreq50", "HpfFatState",
            "VintageDriveInState", "VintageDriveAutoGainState",
            "VioletEqInState", "VioletEqLowCutOff30", "VioletEqLowCutOff50", "VioletEqLowCutOff70", "VioletEqLowCutOff90",
            "VioletEqHighCutOff8", "VioletEqHighCutOff12", "VioletEqHighCutOff16", "VioletEqHighCutOff20",
            "HfCompressorInState", "HfCompressorAutoGainState",
            "StereoImageInState", "StereoImageSoloSide",
            "TransformerInState", "TransformerLfExtendState"
        };

        private static readonly string[] s_realNames =
        {
            "HpfInputTrim", "HpfOutputTrim",
            "VintageDriveInputTrim", "VintageDriveDrive", "VintageDriveDensity", "VintageDriveDryWetMix", "VintageDriveOutputTrim",
            "VioletEqInputTrim", "VioletEqLowGain", "VioletEqHighGain", "VioletEqOutputTrim",
            "HfCompressorInputTrim", "HfCompressorThreshold", "HfCompressorXOverFreq", "HfCompressorDryWetMix", "HfCompressorOutputTrim",
            "StereoImageInputTrim", "StereoImageShuffle", "StereoImageSpace", "StereoImageWidth", "StereoImageOutputTrim",
            "TransformerInputTrim", "TransformerMix", "TransformerAmount", "TransformerShine", "TransformerOutputTrim"
        };

        private static readonly string[] s_meterNames =
        {
            "HpfInputL", "HpfInputR", "HpfOutputL", "HpfOutputR",
            "VintageDriveInputL", "VintageDriveInputR", "VintageDriveOutputL", "VintageDriveOutputR",
            "VioletEqInputL", "VioletEqInputR", "VioletEqOutputL", "VioletEqOutputR",
            "HfCompressorInputL", "HfCompressorInputR", "HfCompressorOutputL", "HfCompressorOutputR",
            "StereoImageInputL", "StereoImageInputR", "StereoImageInputM", "StereoImageInputS",
            "StereoImageOutputL", "StereoImageOutputR", "StereoImageOutputM", "StereoImageOutputS",
            "TransformerInputL", "TransformerInputR", "TransformerOutputL", "TransformerOutputR"
        };

        private readonly Dictionary<string, LedSwitchAssignerControlViewModel> _switches = new Dictionary<string, LedSwitchAssignerControlViewModel>();
        private readonly Dictionary<string, SelectableRealAssignerControlData> _reals = new Dictionary<string, SelectableRealAssignerControlData>();
        private readonly Dictionary<string, ValueDisplayStringViewModel> _strings = new Dictionary<string, ValueDisplayStringViewModel>();
        private readonly Dictionary<string, MeterViewModel> _meters = new Dictionary<string, MeterViewModel>();

        /// <summary>
        /// The read-outs are made only when asked for.
        /// </summary>
        public FusionViewModel(bool makeStringVms = false)
        {
            AddChildren(ProcessingOrder = new FusionProcessingOrderViewModel());
            foreach (string name in s_switchNames)
            {
                AddChildren(_switches[name] = new LedSwitchAssignerControlViewModel());
            }
            foreach (string name in s_realNames)
            {
                AddChildren(_reals[name] = new SelectableRealAssignerControlData());
                if (makeStringVms)
                {
                    AddChildren(_strings[name] = new ValueDisplayStringViewModel());
                }
            }
            foreach (string name in s_meterNames)
            {
                AddChildren(_meters[name] = new MeterViewModel());
            }
        }

        public EffectsRackType EffectType
        {
            get { return EffectsRackType.Fusion; }
        }

        public FusionProcessingOrderViewModel ProcessingOrder { get; private set; }

        public LedSwitchAssignerControlViewModel GetSwitch(string name) => _switches.TryGetValue(name, out var control) ? control : null;

        public SelectableRealAssignerControlData GetParameter(string name) => _reals.TryGetValue(name, out var control) ? control : null;

        public ValueDisplayStringViewModel GetValueString(string name) => _strings.TryGetValue(name, out var control) ? control : null;

        public MeterViewModel GetMeter(string name) => _meters.TryGetValue(name, out var control) ? control : null;

        /// <summary>
        /// Binds each control under its name in the Fusion's control group ("ProcessingOrder",
        /// "HpfInState", "HpfInputTrim", "HpfInputTrimStr", "Meter.HpfInputL", ...).
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
            var controls = new Dictionary<IBuildsAssignerControl, string> { { ProcessingOrder, "ProcessingOrder" } };
            foreach (var control in _switches)
            {
                controls.Add(control.Value, control.Key);
            }
            foreach (var control in _reals)
            {
                controls.Add(control.Value, control.Key);
            }
            foreach (var control in _strings)
            {
                controls.Add(control.Value, control.Key + "Str");
            }
            foreach (var control in _meters)
            {
                controls.Add(control.Value, "Meter." + control.Key);
            }
            assignerScope.BuildAssignerControls(controls);
        }
    }
}
