using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.AssignerConfig;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    /// <summary>
    /// Builds the knob assignments for effect plug-in parameters in every effects rack slot. Each
    /// parameter becomes one EffectFunctionGroup tied to its EffectsRackType. That group gets one
    /// XKnob function that names the parameter and carries a parameter index: 0 for single
    /// parameters, or a band or tap number.
    /// </summary>
    internal class FxParamsFunctionGroups : GroupBuilder
    {
        public FxParamsFunctionGroups()
            : base()
        {
        }

        /// <summary>
        /// This builder adds no control groups; everything it contributes comes from
        /// BuildFunctionGroups.
        /// </summary>
        protected override void BuildControlGroups()
        {
        }

        /// <summary>
        /// All function groups come from the single effect-parameter pass below.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            BuildFXParamsFunctionGroups();
        }

        /// <summary>
        /// Every AddFunction call in this method passes 0 as the first location number and
        /// AssignerFunctionLocation.XKnob. Only the function name and the last index vary. The
        /// index base is not the same for every effect. Graphic, MEQ, multi-tap, dynamic and
        /// parametric EQ parameters count from 1, and slot 0 goes to an overall parameter or is
        /// unused. DeNoiser, AutoGain, DrawEQ, MultiBandComp and SubSynth count from 0, even where
        /// the id suffix counts from 1. Keep each block's base as it is when editing.
        /// </summary>
        private void BuildFXParamsFunctionGroups()
        {
            // Each effects rack slot gets its own full set of groups, because every id is built
            // from that slot's specifier. The same id suffixes repeat once per slot, so suffixes
            // only need to be unique within one slot.
            foreach (FunctionGroupSpecifier s in GetFunctionGroupSpecifiers(AssignerRegularity.EffectsRackSlot))
            {
                // fx is only a scratch reference. Nothing reads it after the AddFunction call that
                // follows, so each assignment can be dropped or reordered on its own.
                FunctionGroup fx;

                // The graphic EQ input gain uses its own function name at index 0. That leaves
                // indices 1 to 32 free for the band gains below.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.GraphicEQ.InputGain"), EffectsRackType.GenericGraphicEQPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "GraphicEQInputGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // This registers 32 band gains, with id suffixes and parameter indices both
                // running from 1 to 32. With the input gain, a slot gets 33 graphic EQ groups.
                for (int i = 1; i <= 32; i++)
                {
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.GraphicEQ." + i.ToString()), EffectsRackType.GenericGraphicEQPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "GraphicEQGain", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                }

                // Every MEQ type repeats the graphic EQ layout: input gain at index 0 and 32 band
                // gains at 1 to 32. The type's name supplies both the id prefix and the
                // function-name prefix.
                foreach (EffectsRackType type in FxGroups.MEQEffectsRackTypes)
                {
                    string name = FxGroups.GetMEQTypeName(type);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".InputGain"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "InputGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    for (int i = 1; i <= 32; i++)
                    {
                        fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + "." + i.ToString()), type, null);
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Gain", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                    }
                }

                // The LeVerb ids do not match the function names: Room maps to ReverbRoomSize,
                // Reflect to ReverbDamp, LoCut and HiCut to the HPF and LPF frequencies, and Mix
                // to ReverbDryWet. Keep both strings when renaming either one.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Input"), EffectsRackType.GenericReverbSimplePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbInputGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Pre"), EffectsRackType.GenericReverbSimplePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPreDelay", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Room"), EffectsRackType.GenericReverbSimplePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbRoomSize", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Reflect"), EffectsRackType.GenericReverbSimplePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDamp", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.LoCut"), EffectsRackType.GenericReverbSimplePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbHPFFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.HiCut"), EffectsRackType.GenericReverbSimplePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbLPFFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Output"), EffectsRackType.GenericReverbSimplePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbOutputGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Mix"), EffectsRackType.GenericReverbSimplePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDryWet", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // Simple Delay

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.Mix"), EffectsRackType.GenericLongDelayPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.Delay"), EffectsRackType.GenericLongDelayPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayDspDelayTime", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.Feedback"), EffectsRackType.GenericLongDelayPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayFeedback", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.LowPass"), EffectsRackType.GenericLongDelayPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayLowPass", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.HighPass"), EffectsRackType.GenericLongDelayPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayHighPass", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.Rate"), EffectsRackType.GenericLongDelayPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayModRate", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.Depth"), EffectsRackType.GenericLongDelayPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayModDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // Mono Delay

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.Mix"), EffectsRackType.GenericLongDelayMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.Delay"), EffectsRackType.GenericLongDelayMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayDspDelayTime", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.Feedback"), EffectsRackType.GenericLongDelayMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayFeedback", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.LowPass"), EffectsRackType.GenericLongDelayMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayLowPass", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.HighPass"), EffectsRackType.GenericLongDelayMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayHighPass", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.Rate"), EffectsRackType.GenericLongDelayMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayModRate", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.Depth"), EffectsRackType.GenericLongDelayMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayModDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // Stereo Double Delay,Triple Delay ad 5 Tap Delay
                foreach (EffectsRackType type in FxGroups.MultiTapDelayEffectsRackTypes)
                {
                    string name = FxGroups.GetMultiTapDelayTypeName(type);
                    // The tap count comes from the type, so the loop bound differs for each
                    // multi-tap type.
                    int numTaps = FxGroups.GetMultiTapDelayNumTaps(type);
                    string baseName = "FXParamsFunctions." + name;

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseName + ".Mix"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Mix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    // Taps count from 1 because index 0 already carries the shared Mix.
                    for (int i = 1; i <= numTaps; ++i)
                    {
                        // Tap ids take the form FXParamsFunctions.<name>.<tap>.<param>, while the
                        // function names omit the tap and rely on the index.
                        string baseTap = baseName + "." + i.ToString();

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".Gain"), type, null);
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Gain", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".Delay"), type, null);
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "DspDelayTime", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".Feedback"), type, null);
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Feedback", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".FilterFrequency"), type, null);
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "FilterFrequency", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".ModRate"), type, null);
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ModRate", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".ModDepth"), type, null);
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ModDepth", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                    }
                }

                // The bus compressor, de-esser and later single-instance plug-ins each register
                // parameters at index 0 only, one group per knob.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BusComp.Mix"), EffectsRackType.GenericBusCompressorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BusCompMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BusComp.InputGain"), EffectsRackType.GenericBusCompressorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BusCompInputGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BusComp.Threshold"), EffectsRackType.GenericBusCompressorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BusCompThreshold", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BusComp.MakeUp"), EffectsRackType.GenericBusCompressorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BusCompMakeUp", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BusComp.ScHpfFreq"), EffectsRackType.GenericBusCompressorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BusCompScHpfFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DeEsser.Threshold"), EffectsRackType.GenericDeEsserPlugin, null);
                // The de-esser ids use short suffixes (Threshold, Freq), while the function names
                // use DeEsserThresh and DeEsserFiltFreq.
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DeEsserThresh", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DeEsser.Ratio"), EffectsRackType.GenericDeEsserPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DeEsserRatio", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DeEsser.Freq"), EffectsRackType.GenericDeEsserPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DeEsserFiltFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // Each dynamic EQ type registers eight functions per band, with the band number
                // (from 1) as the index. For example, 4 bands give 32 groups. A type with no bands
                // adds nothing.
                foreach (EffectsRackType type in FxGroups.DynamicEQEffectsRackTypes)
                {
                    int numBands = FxGroups.GetDynamicEQNumBands(type);
                    string name = FxGroups.GetDynamicEQTypeName(type);
                    string baseName = "FXParamsFunctions." + name;

                    for (int i = 1; i <= numBands; ++i)
                    {
                        string baseBand = baseName + "." + i.ToString();

                        // These calls build each group inline because no local reference is
                        // needed. They are equivalent to the fx pattern used elsewhere.
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Freq"), type, null), name + "Freq", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Q"), type, null), name + "Q", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".StaticGain"), type, null), name + "StaticGain", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Gain"), type, null), name + "Gain", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Threshold"), type, null), name + "Threshold", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Ratio"), type, null), name + "Ratio", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Attack"), type, null), name + "Attack", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Release"), type, null), name + "Release", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                    }
                }

                // The function generator ids use the FuncGen prefix, while the function names use
                // Generator.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FuncGen.Gain"), EffectsRackType.GeneratorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "GeneratorGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FuncGen.Freq"), EffectsRackType.GeneratorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "GeneratorFrequency", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusVocal.Mix"), EffectsRackType.GenericChorusVocalPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusVocalMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusVocal.ModRate"), EffectsRackType.GenericChorusVocalPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusVocalModRate", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusVocal.ModDepth"), EffectsRackType.GenericChorusVocalPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusVocalModDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusVocal.Width"), EffectsRackType.GenericChorusVocalPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusVocalWidth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The ChorusStereo ids register against the HQ stereo chorus type.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusStereo.Mix"), EffectsRackType.GenericChorusHQStereoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusStereoMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusStereo.ModRate"), EffectsRackType.GenericChorusHQStereoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusStereoModRate", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusStereo.ModDepth"), EffectsRackType.GenericChorusHQStereoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusStereoModDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusStereo.Width"), EffectsRackType.GenericChorusHQStereoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusStereoWidth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.Mix"), EffectsRackType.GenericChorusGuitarPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.ModRate"), EffectsRackType.GenericChorusGuitarPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarModRate", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.ModDepth"), EffectsRackType.GenericChorusGuitarPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarModDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.Width"), EffectsRackType.GenericChorusGuitarPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarWidth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.ToneLow"), EffectsRackType.GenericChorusGuitarPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarToneLow", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.ToneMid"), EffectsRackType.GenericChorusGuitarPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarToneMid", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.ToneHigh"), EffectsRackType.GenericChorusGuitarPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarToneHigh", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.Mix"), EffectsRackType.GenericChorusBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The band-split chorus keeps separate rate and depth parameters per band as
                // distinct single functions at index 0, not as indexed bands.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModRateLow"), EffectsRackType.GenericChorusBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModRateLow", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModDepthLow"), EffectsRackType.GenericChorusBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModDepthLow", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModRateMid"), EffectsRackType.GenericChorusBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModRateMid", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModDepthMid"), EffectsRackType.GenericChorusBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModDepthMid", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModRateHigh"), EffectsRackType.GenericChorusBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModRateHigh", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModDepthHigh"), EffectsRackType.GenericChorusBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModDepthHigh", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.BandMix"), EffectsRackType.GenericChorusBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitBandMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.Mix"), EffectsRackType.GenericPhaserClassicMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.Poles"), EffectsRackType.GenericPhaserClassicMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicPoles", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.Frequency"), EffectsRackType.GenericPhaserClassicMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicFrequency", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.Feedback"), EffectsRackType.GenericPhaserClassicMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicFeedback", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.ModRate"), EffectsRackType.GenericPhaserClassicMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicModRate", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.ModDepth"), EffectsRackType.GenericPhaserClassicMonoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicModDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerClassic.Mix"), EffectsRackType.GenericFlangerClassicPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerClassicMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerClassic.ModRate"), EffectsRackType.GenericFlangerClassicPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerClassicModRate", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerClassic.ModDepth"), EffectsRackType.GenericFlangerClassicPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerClassicModDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerClassic.Feedback"), EffectsRackType.GenericFlangerClassicPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerClassicFeedback", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerEnvelope.Mix"), EffectsRackType.GenericFlangerEnvelopePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerEnvelopeMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerEnvelope.ModDepth"), EffectsRackType.GenericFlangerEnvelopePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerEnvelopeModDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerEnvelope.Feedback"), EffectsRackType.GenericFlangerEnvelopePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerEnvelopeFeedback", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerEnvelope.Threshold"), EffectsRackType.GenericFlangerEnvelopePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerEnvelopeThreshold", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerEnvelope.Sensitivity"), EffectsRackType.GenericFlangerEnvelopePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerEnvelopeSensitivity", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The id uses the FlangerBandsplit spelling and registers against
                // GenericFlangerBandSplitPlugin. Both id and function name keep the lower-case s.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerBandsplit.Mix"), EffectsRackType.GenericFlangerBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerBandsplitMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerBandsplit.ModRate"), EffectsRackType.GenericFlangerBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerBandsplitModRate", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerBandsplit.ModDepth"), EffectsRackType.GenericFlangerBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerBandsplitModDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerBandsplit.Feedback"), EffectsRackType.GenericFlangerBandSplitPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerBandsplitFeedback", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.Mix"), EffectsRackType.GenericFlangerPanningPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.ModRate"), EffectsRackType.GenericFlangerPanningPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningModRate", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.ModDepth"), EffectsRackType.GenericFlangerPanningPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningModDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.Feedback"), EffectsRackType.GenericFlangerPanningPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningFeedback", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.PanRate"), EffectsRackType.GenericFlangerPanningPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningPanRate", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.PanDepth"), EffectsRackType.GenericFlangerPanningPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningPanDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DeNoiser.Threshold"), EffectsRackType.GenericDeNoiserPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DeNoiserThreshold", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // There are six DeNoiser gains. The id suffixes run Gain1 to Gain6, but the
                // parameter index is i - 1, from 0 to 5. For example, Gain1 drives index 0. The
                // threshold above also uses index 0, but under a different function name.
                for (int i = 1; i <= 6; ++i)
                {
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DeNoiser.Gain" + i.ToString()), EffectsRackType.GenericDeNoiserPlugin, null);
                    // The index is zero-based here, unlike the graphic EQ bands.
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DeNoiserGain", AssignerRegularity.EffectsRack, 0, i - 1, AssignerFunctionLocation.XKnob);
                }

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ListenMicComp.Mix"), EffectsRackType.GenericListenMicCompPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ListenMicCompMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ListenMicComp.Amount"), EffectsRackType.GenericListenMicCompPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ListenMicCompAmount", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ListenMicComp.MakeUp"), EffectsRackType.GenericListenMicCompPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ListenMicCompMakeUp", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PitchShifter.Mix"), EffectsRackType.GenericPitchShifterPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PitchShifterMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PitchShifter.Pitch"), EffectsRackType.GenericPitchShifterPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PitchShifterPitch", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The fine pitch id and function name both contain a dot, as
                // PitchShifterPitch.Fine. The id extends the coarse Pitch id rather than standing
                // beside it.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PitchShifter.Pitch.Fine"), EffectsRackType.GenericPitchShifterPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PitchShifterPitch.Fine", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PitchShifter.Delay"), EffectsRackType.GenericPitchShifterPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PitchShifterDelay", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PitchShifter.Feedback"), EffectsRackType.GenericPitchShifterPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PitchShifterFeedback", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The Vhd ids say Input and Output, while the function names say VhdInGain and
                // VhdOutGain.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Vhd.Input"), EffectsRackType.GenericVintageHarmonicDistortionPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "VhdInGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Vhd.Effect"), EffectsRackType.GenericVintageHarmonicDistortionPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "VhdEffect", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Vhd.Curve"), EffectsRackType.GenericVintageHarmonicDistortionPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "VhdCurve", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Vhd.Order"), EffectsRackType.GenericVintageHarmonicDistortionPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "VhdOrder", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Vhd.Output"), EffectsRackType.GenericVintageHarmonicDistortionPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "VhdOutGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TransientShaper.Gain"), EffectsRackType.GenericTransientShaperPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TransientShaperGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TransientShaper.Amount"), EffectsRackType.GenericTransientShaperPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TransientShaperAmount", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TransientShaper.Speed"), EffectsRackType.GenericTransientShaperPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TransientShaperSpeed", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TransientShaper.OutGain"), EffectsRackType.GenericTransientShaperPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TransientShaperOutGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.InGain"), EffectsRackType.GenericEnhancerPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerInGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.LfCutOff"), EffectsRackType.GenericEnhancerPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerLfCutOff", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.LfDrive"), EffectsRackType.GenericEnhancerPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerLfDrive", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.LfAmount"), EffectsRackType.GenericEnhancerPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerLfAmount", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.HfCutOff"), EffectsRackType.GenericEnhancerPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerHfCutOff", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.HfDrive"), EffectsRackType.GenericEnhancerPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerHfDrive", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.HfAmount"), EffectsRackType.GenericEnhancerPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerHfAmount", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.OutGain"), EffectsRackType.GenericEnhancerPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerOutGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FFTAnalyser.Offset"), EffectsRackType.GenericFFTAnalyser, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FFTAnalyserOffset", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.Mix"), EffectsRackType.GenericReverbGatedPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.VerbSize"), EffectsRackType.GenericReverbGatedPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedVerbSize", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.VerbDiffusion"), EffectsRackType.GenericReverbGatedPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedVerbDiffusion", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.VerbColour"), EffectsRackType.GenericReverbGatedPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedVerbColour", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.GateTime"), EffectsRackType.GenericReverbGatedPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedGateTime", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.GateReleaseTime"), EffectsRackType.GenericReverbGatedPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedGateReleaseTime", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.GateThreshold"), EffectsRackType.GenericReverbGatedPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedGateThreshold", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.Mix"), EffectsRackType.GenericReverbPlatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The plate reverb id says ErVerbMix, while the function name says ERVerbMix. The
                // damping ids shorten Damping to Damp.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.ErVerbMix"), EffectsRackType.GenericReverbPlatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateERVerbMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbSize"), EffectsRackType.GenericReverbPlatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbSize", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbDecay"), EffectsRackType.GenericReverbPlatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbDecay", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbDiffusion"), EffectsRackType.GenericReverbPlatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbDiffusion", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbDampLow"), EffectsRackType.GenericReverbPlatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbDampingLow", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbDampHigh"), EffectsRackType.GenericReverbPlatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbDampingHigh", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbColour"), EffectsRackType.GenericReverbPlatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbColour", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // Every hall reverb type registers the same thirteen single parameters at index 0,
                // with the type name as the prefix of both id and function name.
                foreach (EffectsRackType type in FxGroups.ReverbHallEffectsRackTypes)
                {
                    string name = FxGroups.GetReverbHallTypeName(type);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".Mix"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Mix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERVerbMix"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERVerbMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".PreDelay"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "PreDelay", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".VerbSize"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "VerbSize", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".VerbDecay"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "VerbDecay", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".VerbDampingLow"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "VerbDampingLow", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".VerbDampingHigh"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "VerbDampingHigh", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERSize"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERSize", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERDensity"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERDensity", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERLength"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERLength", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERCurve"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERCurve", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERDampingLow"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERDampingLow", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERDampingHigh"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERDampingHigh", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);
                }

                // Each AutoGain type has Attack, Release and PostGain at index 0, then one PreGain
                // per channel given by GetAutoGainSize. The PreGain id suffix counts from 1 and
                // the index counts from 0, so PreGain1 drives index 0. A size of 0 gives no
                // PreGain groups.
                foreach (EffectsRackType type in FxGroups.AutoGainEffectsRackTypes)
                {
                    int numGains = FxGroups.GetAutoGainSize(type);
                    string name = FxGroups.GetAutoGainTypeName(type);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".Attack"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Attack", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".Release"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Release", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".PostGain"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "PostGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                    for (int i = 1; i <= numGains; ++i)
                    {
                        fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".PreGain" + i.ToString()), type, null);
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "PreGain", AssignerRegularity.EffectsRack, 0, i - 1, AssignerFunctionLocation.XKnob);
                    }
                }

                // The DrawEQ groups register against GenericStochasticEQPlugin.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DrawEQ.OutputGain"), EffectsRackType.GenericStochasticEQPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DrawEQOutputGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The DrawEQ band loop counts from 0. The id suffixes run Gain0 to Gain31 and
                // match indices 0 to 31 directly. The output gain also uses index 0, under its own
                // function name.
                for (int i = 0; i < 32; ++i)
                {
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DrawEQ.Gain" + i.ToString()), EffectsRackType.GenericStochasticEQPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DrawEQGain", AssignerRegularity.EffectsRack, 0, i, AssignerFunctionLocation.XKnob);
                }

                // The two crossover frequencies are single parameters at index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp.LowFreq"), EffectsRackType.GenericMultibandCompPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompLowFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp.HighFreq"), EffectsRackType.GenericMultibandCompPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompHighFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // There are three bands. The ids use 1 to 3, and the indices use i - 1, so 0 to 2.
                // For example, MultiBandComp.2.Ratio drives MultiBandCompRatio at index 1.
                for (int i = 1; i <= 3; ++i)
                {
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".Threshold"), EffectsRackType.GenericMultibandCompPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompThreshold", AssignerRegularity.EffectsRack, 0, i - 1, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".Ratio"), EffectsRackType.GenericMultibandCompPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompRatio", AssignerRegularity.EffectsRack, 0, i - 1, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".Attack"), EffectsRackType.GenericMultibandCompPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompAttack", AssignerRegularity.EffectsRack, 0, i - 1, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".Release"), EffectsRackType.GenericMultibandCompPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompRelease", AssignerRegularity.EffectsRack, 0, i - 1, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".Knee"), EffectsRackType.GenericMultibandCompPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompKnee", AssignerRegularity.EffectsRack, 0, i - 1, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".MaxGR"), EffectsRackType.GenericMultibandCompPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompMaxGR", AssignerRegularity.EffectsRack, 0, i - 1, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".MakeUp"), EffectsRackType.GenericMultibandCompPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompMakeUp", AssignerRegularity.EffectsRack, 0, i - 1, AssignerFunctionLocation.XKnob);
                }

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.Threshold"), EffectsRackType.GenericRackGatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateThreshold", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.Range"), EffectsRackType.GenericRackGatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateRange", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.HpfFreq"), EffectsRackType.GenericRackGatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateHpfFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.LpfFreq"), EffectsRackType.GenericRackGatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateLpfFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.Attack"), EffectsRackType.GenericRackGatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateAttack", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.Release"), EffectsRackType.GenericRackGatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateRelease", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.Hold"), EffectsRackType.GenericRackGatePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateHold", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The ReverbDegen function names end in Function, and Size maps to RoomSize. The
                // ids do not follow this pattern.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.Mix"), EffectsRackType.GenericReverbDegenPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenMixFunction", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.PreDelay"), EffectsRackType.GenericReverbDegenPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenPreDelayFunction", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.Size"), EffectsRackType.GenericReverbDegenPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenRoomSizeFunction", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.Damping"), EffectsRackType.GenericReverbDegenPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenDampingFunction", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.Texture"), EffectsRackType.GenericReverbDegenPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenTextureFunction", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.Amount"), EffectsRackType.GenericReverbDegenPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenAmountFunction", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.HpfFreq"), EffectsRackType.GenericReverbDegenPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenHpfFreqFunction", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.LpfFreq"), EffectsRackType.GenericReverbDegenPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenLpfFreqFunction", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LissajousPhaseScope.Zoom"), EffectsRackType.GenericLissajousPhaseScopePlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "LissajousPhaseScopeZoom", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // Parametric EQ groups use the FXMultiParamsFunctions prefix rather than
                // FXParamsFunctions. Each band gets a parent group with Freq, Gain and Q children,
                // and every child also gets LedOnId.
                foreach (EffectsRackType type in FxGroups.ParametricEQEffectsRackTypes)
                {
                    string name = FxGroups.GetParametricEQTypeName(type);
                    int numBands = FxGroups.GetParametricEQNumBands(type);

                    // Bands count from 1, and b is used both in the ids and as the parameter
                    // index.
                    for (int b = 1; b <= numBands; b++)
                    {
                        // The first and last bands are trim bands. For example, with 6 bands,
                        // bands 1 and 6 are trim and bands 2 to 5 are full. With a single band,
                        // band 1 is both first and last.
                        bool isTrimBand = ((b == 1) || (b == numBands));

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + "." + b.ToString()), type, null);

                        EffectFunctionGroup freq = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + "." + b.ToString() + ".Freq"), type, null);
                        // Frequency is attached to the band's parent group under "Page", and it
                        // gets a knob on every band, trim or not.
                        fx.AddFunctionGroup(freq, "Page");
                        GroupBuilderNetworkLocationHelpers.AddFunction(freq, name + "Freq", AssignerRegularity.EffectsRack, 0, b, AssignerFunctionLocation.XKnob);
                        freq.AddFunction(LedOnId);

                        EffectFunctionGroup gain = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + "." + b.ToString() + ".Gain"), type, null);
                        // On trim bands the gain knob is replaced by a blank display function ( "
                        // " ), so the position shows empty text instead of driving a parameter.
                        if (isTrimBand)
                        {
                            gain.AddFunction(CommonFunctionStore.GetDisplayFunctionId(" "));
                        }
                        else
                        {
                            GroupBuilderNetworkLocationHelpers.AddFunction(gain, name + "Gain", AssignerRegularity.EffectsRack, 0, b, AssignerFunctionLocation.XKnob);
                        }
                        gain.AddFunction(LedOnId);

                        EffectFunctionGroup q = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + "." + b.ToString() + ".Q"), type, null);
                        // On trim bands Q is blanked in the same way as gain.
                        if (isTrimBand)
                        {
                            q.AddFunction(CommonFunctionStore.GetDisplayFunctionId(" "));
                        }
                        else
                        {
                            GroupBuilderNetworkLocationHelpers.AddFunction(q, name + "Q", AssignerRegularity.EffectsRack, 0, b, AssignerFunctionLocation.XKnob);
                        }
                        q.AddFunction(LedOnId);
                    }

                    // Each parametric type also gets one FFT overlay parent group. Its Offset
                    // child sits at index 0 and is attached with a null page name, unlike the band
                    // frequency's "Page".
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + ".FFTOverlay"), type, null);
                    FunctionGroup fftOverlay = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + ".FFTOverlay.Offset"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fftOverlay, name + "FFTOverlayOffset", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);
                    fftOverlay.AddFunction(LedOnId);
                    fx.AddFunctionGroup(fftOverlay, null);
                }

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.PreGain"), EffectsRackType.GenericAmplifierSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabPreGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.Buzz"), EffectsRackType.GenericAmplifierSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabBuzz", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.Punch"), EffectsRackType.GenericAmplifierSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabPunch", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.Crunch"), EffectsRackType.GenericAmplifierSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabCrunch", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.Drive"), EffectsRackType.GenericAmplifierSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabDrive", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.Low"), EffectsRackType.GenericAmplifierSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabLow", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.High"), EffectsRackType.GenericAmplifierSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabHigh", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.PostGain"), EffectsRackType.GenericAmplifierSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabPostGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Drive"), EffectsRackType.GenericBassAmpSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpDrive", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Presence"), EffectsRackType.GenericBassAmpSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpPresence", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Blend"), EffectsRackType.GenericBassAmpSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpBlend", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Bass"), EffectsRackType.GenericBassAmpSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpBass", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Mid"), EffectsRackType.GenericBassAmpSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpMid", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Treble"), EffectsRackType.GenericBassAmpSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpTreble", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.PostGain"), EffectsRackType.GenericBassAmpSimulatorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpPostGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Mix"), EffectsRackType.GenericVintageTapeEchoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Time"), EffectsRackType.GenericVintageTapeEchoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoDspDelayTime", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Repeats"), EffectsRackType.GenericVintageTapeEchoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoRepeats", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.WowAndFlutter"), EffectsRackType.GenericVintageTapeEchoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoWowAndFlutter", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Drive"), EffectsRackType.GenericVintageTapeEchoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoDrive", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Bass"), EffectsRackType.GenericVintageTapeEchoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoBass", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Treble"), EffectsRackType.GenericVintageTapeEchoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoTreble", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.OutputGain"), EffectsRackType.GenericVintageTapeEchoPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoOutputGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PingPongDelay.Mix"), EffectsRackType.GenericLongDelayStereoMJPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PingPongDelayMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PingPongDelay.Delay"), EffectsRackType.GenericLongDelayStereoMJPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PingPongDelayDspDelayTime", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PingPongDelay.DelayTimeOffset"), EffectsRackType.GenericLongDelayStereoMJPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PingPongDelayDelayTimeOffset", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PingPongDelay.Feedback"), EffectsRackType.GenericLongDelayStereoMJPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PingPongDelayFeedback", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PingPongDelay.Width"), EffectsRackType.GenericLongDelayStereoMJPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PingPongDelayWidth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The monitoring ids say Crossover and Level, while the function names add
                // BassMgmt.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiFormatMonitoring.Crossover"), EffectsRackType.GenericMultiFormatSpeakerPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiFormatMonitoringBassMgmtCrossover", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiFormatMonitoring.Level"), EffectsRackType.GenericMultiFormatSpeakerPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiFormatMonitoringBassMgmtLevel", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoBpm.HpfFreq"), EffectsRackType.GenericBeatTrackBpmPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoBpmHpfFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoBpm.LpfFreq"), EffectsRackType.GenericBeatTrackBpmPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoBpmLpfFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoBpm.Sensitivity"), EffectsRackType.GenericBeatTrackBpmPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoBpmSensitivity", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoBpm.MinBpm"), EffectsRackType.GenericBeatTrackBpmPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoBpmMinBpm", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoBpm.MaxBpm"), EffectsRackType.GenericBeatTrackBpmPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoBpmMaxBpm", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SubSynth.SubGain"), EffectsRackType.GenericSubSynthPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SubSynthSubGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SubSynth.LfBoost"), EffectsRackType.GenericSubSynthPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SubSynthLfBoost", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // SubSynth has four bands. The ids use 1 to 4, and dspTap = tap - 1 gives
                // parameter indices 0 to 3. The SubGain and LfBoost above also use index 0, under
                // different function names.
                for (int tap = 1; tap <= 4; ++tap)
                {
                    int dspTap = tap - 1;

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SubSynth." + tap.ToString() + ".BandGain"), EffectsRackType.GenericSubSynthPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SubSynthBandGain", AssignerRegularity.EffectsRack, 0, dspTap, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SubSynth." + tap.ToString() + ".BandCentreFreq"), EffectsRackType.GenericSubSynthPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SubSynthBandCentreFreq", AssignerRegularity.EffectsRack, 0, dspTap, AssignerFunctionLocation.XKnob);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SubSynth." + tap.ToString() + ".BandWidth"), EffectsRackType.GenericSubSynthPlugin, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SubSynthBandWidth", AssignerRegularity.EffectsRack, 0, dspTap, AssignerFunctionLocation.XKnob);
                }

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoPan.Offset"), EffectsRackType.GenericAutoPanPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoPanOffset", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoPan.Width"), EffectsRackType.GenericAutoPanPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoPanWidth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The AutoPan Rate id maps to the AutoPanDspDelayTime function name.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoPan.Rate"), EffectsRackType.GenericAutoPanPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoPanDspDelayTime", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoPan.Steps"), EffectsRackType.GenericAutoPanPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoPanSteps", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoPan.Smoothing"), EffectsRackType.GenericAutoPanPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoPanSmoothing", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The TfAnalyser function names contain a dot, as in TfAnalyser.IrAveLen, unlike
                // the other function names in this file.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TfAnalyser.IrAveLen"), EffectsRackType.GenericTransferFunctionPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TfAnalyser.IrAveLen", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TfAnalyser.RefDelay"), EffectsRackType.GenericTransferFunctionPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TfAnalyser.RefDelay", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TfAnalyser.TfAveLen"), EffectsRackType.GenericTransferFunctionPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TfAnalyser.TfAveLen", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TfAnalyser.RefThresh"), EffectsRackType.GenericTransferFunctionPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TfAnalyser.RefThresh", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SignalDetector.Threshold"), EffectsRackType.GenericSignalDetectorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SignalDetectorThreshold", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // Bypass is registered as an XKnob function at index 0, like the other parameters.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SignalDetector.Bypass"), EffectsRackType.GenericSignalDetectorPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SignalDetectorBypass", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The Blitzer ids and function names register against GenericInter2019Saturator.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.InputGain"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerInputGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.OutputGain"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerOutputGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.Attack"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerAttack", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.Release"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerRelease", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.AttackMod"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerAttackMod", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.Saturation"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerSaturation", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.HpfFreq"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerHpfFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.BellFreq"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerBellFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.BellGain"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerBellGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.BellQ"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerBellQ", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.DryTrim"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerDryTrim", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.WetMix"), EffectsRackType.GenericInter2019Saturator, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerWetMix", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                // The PSE ids register against GenericPseudoSidechainExpanderPlugin. The id
                // suffixes match the function-name suffixes.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.DuckGain"), EffectsRackType.GenericPseudoSidechainExpanderPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSEDuckGain", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.ExtKeyDly"), EffectsRackType.GenericPseudoSidechainExpanderPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSEExtKeyDly", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.Thresh"), EffectsRackType.GenericPseudoSidechainExpanderPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSEThresh", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.Depth"), EffectsRackType.GenericPseudoSidechainExpanderPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSEDepth", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.LpfFreq"), EffectsRackType.GenericPseudoSidechainExpanderPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSELpfFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.HpfFreq"), EffectsRackType.GenericPseudoSidechainExpanderPlugin, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSEHpfFreq", AssignerRegularity.EffectsRack, 0, 0, AssignerFunctionLocation.XKnob);
            }

        }
    }
}
