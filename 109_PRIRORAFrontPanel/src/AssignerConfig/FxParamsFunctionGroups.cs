/*
 * Builds one function group per adjustable effect parameter, for each function group specifier
 * that GetFunctionGroupSpecifiers returns for AssignerRegularity.PerRackSlot, and ties each group
 * to an audio-server function through a name and an index. BuildFunctionGroups is the only
 * override with a body, and it hands straight to BuildFXParamsFunctionGroups; BuildControlGroups
 * does nothing. Inside the specifier loop the effect blocks run in a fixed order. Some blocks are
 * written out by hand and others are generated from the type lists and size lookups in FxGroups.
 * Parametric EQ types differ from the rest: they build a per-band parent group and Freq, Gain and
 * Q groups under a separate id prefix, and they add LedOnId entries.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.AssignerConfig;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    /// <summary>
    /// A GroupBuilder that adds function groups only. Every group it creates is an
    /// EffectFunctionGroup bound to one EffectsRackType. The class declares no fields. Its only
    /// working state is the local variable fx inside the build method and the groups handed to
    /// GroupBuilderNetworkLocationHelpers.AddFunction.
    /// </summary>
    internal class FxParamsFunctionGroups : GroupBuilder
    {
        /// <summary>
        /// Adds nothing to the parameterless base constructor, because the class has no state of
        /// its own to prepare.
        /// </summary>
        public FxParamsFunctionGroups()
            : base()
        {
        }

        /// <summary>
        /// Left empty, so this builder adds no control groups of its own. The function groups below
        /// do not depend on anything this override could set up.
        /// </summary>
        protected override void BuildControlGroups()
        {
        }

        /// <summary>
        /// Produces the entire set of effect parameter groups in one call. Any further function
        /// groups for this builder would go in this override, beside that call.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            // All specifiers, effect types and parameters are handled inside this one method. The
            // order of blocks within it sets the order in which groups are created.
            BuildFXParamsFunctionGroups();
        }

        /// <summary>
        /// Every AddFunction call in this method passes 0 as the first location number and
        /// AssignerFunctionLocation.AudioServer. Only the function name and the last index vary. The
        /// index base is not the same for every effect. Graphic, MEQ, multi-tap, dynamic and
        /// parametric EQ parameters count from 1, and slot 0 goes to an overall parameter or is
        /// unused. DeNoiser, AutoGain, DrawEQ, MultiBandComp and SubSynth count from 0, even where
        /// the id suffix counts from 1. Keep each block's base as it is when editing.
        /// </summary>
        private void BuildFXParamsFunctionGroups()
        {
            // The full set below is rebuilt for each specifier. The id suffix strings are
            // identical on every pass, so ids differ between slots only through what
            // s.ToFunctionGroupId does with them. The specifiers are requested with
            // AssignerRegularity.PerRackSlot, while each AddFunction call passes
            // AssignerRegularity.PerRack. If the specifier sequence is empty, no groups are built
            // at all.
            foreach (FunctionGroupSpecifier s in GetFunctionGroupSpecifiers(AssignerRegularity.PerRackSlot))
            {
                // Reassigned for almost every parameter. Each new group replaces the previous
                // reference, and this method keeps no collection of the groups it creates.
                // Per-band parametric EQ children are the only groups linked to a parent here,
                // through AddFunctionGroup.
                FunctionGroup fx;

                // Graphic EQ begins with one input gain group at index 0, ahead of its band
                // groups. Together with the 32 bands, that gives 33 graphic EQ groups per
                // specifier. Every EffectFunctionGroup in this method is built with null as its
                // third argument.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.GraphicEQ.InputGain"), EffectsRackType.GraphicEQ, null);
                // The input gain uses its own function name, GraphicEQInputGain, so sharing index
                // 0 with nothing else in this block is a matter of the name rather than the
                // number.
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "GraphicEQInputGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Bands run from 1 to 32 inclusive with a fixed bound; there is no lookup of a
                // band count for this type.
                for (int i = 1; i <= 32; i++)
                {
                    // The band number is used directly as the last id segment. For example, i = 5
                    // gives the suffix FXParamsFunctions.GraphicEQ.5.
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.GraphicEQ." + i.ToString()), EffectsRackType.GraphicEQ, null);
                    // Each of the 32 band groups uses the same GraphicEQGain function name and
                    // passes i as its index. For example, band 5 maps to index 5 and band 32 to
                    // index 32.
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "GraphicEQGain", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                }

                // Repeats the graphic EQ layout once for each type in
                // FxGroups.MEQEffectsRackTypes. If that list is empty, the block adds nothing.
                foreach (EffectsRackType type in FxGroups.MEQEffectsRackTypes)
                {
                    // The display name is used both as the id segment and as the prefix of the
                    // function names. A type named X yields the ids FXParamsFunctions.X.InputGain
                    // and FXParamsFunctions.X.1 to X.32, with the functions XInputGain and XGain.
                    string name = FxGroups.GetMEQTypeName(type);

                    // Input gain comes first for each type, at index 0, as it does for the graphic
                    // EQ.
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".InputGain"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "InputGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    // Uses the same fixed range of 1 to 32 as the graphic EQ. Unlike the
                    // multi-tap, dynamic EQ and parametric EQ loops, it does not ask FxGroups for
                    // a band count, so every MEQ type gets exactly 32 band groups.
                    for (int i = 1; i <= 32; i++)
                    {
                        fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + "." + i.ToString()), type, null);
                        // The band number is the index, so for any MEQ type band 1 maps to index 1
                        // and band 32 to index 32 of the name + "Gain" function.
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Gain", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                    }
                }

                // This reverb block uses LeVerb as its id segment, while its function names start
                // with Reverb and often use different words. Reflect pairs with ReverbDamp, LoCut
                // with ReverbHPFFreq, HiCut with ReverbLPFFreq and Mix with ReverbDryWet, so an id
                // here cannot be derived from its function name. All eight groups use
                // EffectsRackType.Reverb and index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Input"), EffectsRackType.Reverb, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbInputGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Pre pairs with ReverbPreDelay and Room with ReverbRoomSize. Each is a single
                // value for the whole effect, so it sits at index 0 and is told apart from its
                // neighbours only by function name.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Pre"), EffectsRackType.Reverb, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPreDelay", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Room"), EffectsRackType.Reverb, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbRoomSize", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Reflect"), EffectsRackType.Reverb, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDamp", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.LoCut"), EffectsRackType.Reverb, null);
                // The cut filters swap naming style between id and function: LoCut becomes a
                // high-pass frequency name and HiCut a low-pass frequency name.
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbHPFFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.HiCut"), EffectsRackType.Reverb, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbLPFFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Output"), EffectsRackType.Reverb, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbOutputGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LeVerb.Mix"), EffectsRackType.Reverb, null);
                // Mix is the last reverb parameter, and it is paired with the ReverbDryWet
                // function rather than a name ending in Mix.
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDryWet", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Simple Delay

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.Mix"), EffectsRackType.SimpleDelay, null);
                // The simple delay has seven parameters, all at index 0. Most id suffixes match
                // the end of their function name. The exceptions are Delay, which pairs with
                // SimpleDelayDspDelayTime, and Rate and Depth, which pair with SimpleDelayModRate
                // and SimpleDelayModDepth.
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.Delay"), EffectsRackType.SimpleDelay, null);
                // The DspDelayTime function name is also used by the short delay, the multi-tap
                // delays, the tape echo, the ping-pong delay and the auto-pan Rate id. Searching
                // for it finds every delay-time mapping in this method.
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayDspDelayTime", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.Feedback"), EffectsRackType.SimpleDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayFeedback", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.LowPass"), EffectsRackType.SimpleDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayLowPass", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.HighPass"), EffectsRackType.SimpleDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayHighPass", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.Rate"), EffectsRackType.SimpleDelay, null);
                // Rate and Depth ids are shortened; the function names carry the Mod prefix.
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayModRate", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SimpleDelay.Depth"), EffectsRackType.SimpleDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SimpleDelayModDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Mono Delay

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.Mix"), EffectsRackType.ShortSimpleDelay, null);
                // Parallels the simple delay block line for line: the same seven parameters in the
                // same order and the same pairing of id and function name. Only the
                // ShortSimpleDelay type, id segment and name prefix differ.
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.Delay"), EffectsRackType.ShortSimpleDelay, null);
                // As in the simple delay, the Delay id maps to the DspDelayTime function, here
                // with the ShortSimpleDelay prefix.
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayDspDelayTime", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.Feedback"), EffectsRackType.ShortSimpleDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayFeedback", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.LowPass"), EffectsRackType.ShortSimpleDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayLowPass", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.HighPass"), EffectsRackType.ShortSimpleDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayHighPass", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.Rate"), EffectsRackType.ShortSimpleDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayModRate", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ShortSimpleDelay.Depth"), EffectsRackType.ShortSimpleDelay, null);
                // This is the last short delay parameter. The seven groups here and the seven in
                // the simple delay block are kept as two separate hand-written blocks rather than
                // a loop over the two types.
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ShortSimpleDelayModDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Stereo Double Delay,Triple Delay ad 5 Tap Delay
                foreach (EffectsRackType type in FxGroups.MultiTapDelayEffectsRackTypes)
                {
                    // The name from GetMultiTapDelayTypeName is used both as the id path segment
                    // and as the function-name prefix for every group in this type's block.
                    string name = FxGroups.GetMultiTapDelayTypeName(type);
                    // The tap count comes from FxGroups for each type. It sets how many six-group
                    // tap blocks follow the single Mix group.
                    int numTaps = FxGroups.GetMultiTapDelayNumTaps(type);
                    // The shared id prefix for this type. The Mix group and each tap path are
                    // built by appending to it.
                    string baseName = "FXParamsFunctions." + name;

                    // Mix applies to the whole effect, at index 0, and is built once per type
                    // before any tap.
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseName + ".Mix"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Mix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    // Taps are 1-based in both the id and the index. With numTaps = 3 the loop
                    // adds 18 groups after Mix, and tap 2 gets ids ending .2.Gain through
                    // .2.ModDepth, all at index 2. If numTaps is 0 or less, only Mix is built.
                    for (int i = 1; i <= numTaps; ++i)
                    {
                        string baseTap = baseName + "." + i.ToString();

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".Gain"), type, null);
                        // Every per-tap group passes the tap number i as its index, so the six
                        // parameters of one tap share an index and differ only by function name.
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Gain", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".Delay"), type, null);
                        // The Delay id is paired with the DspDelayTime function name, the same
                        // pairing the single delays use.
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "DspDelayTime", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".Feedback"), type, null);
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Feedback", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".FilterFrequency"), type, null);
                        // FilterFrequency and the two modulation parameters keep the same word in
                        // the id and in the function name.
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "FilterFrequency", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".ModRate"), type, null);
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ModRate", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);

                        fx = new EffectFunctionGroup(s.ToFunctionGroupId(baseTap + ".ModDepth"), type, null);
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ModDepth", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                    }
                }

                // The bus compressor has five whole-effect parameters at index 0, and each id
                // suffix matches the end of its function name exactly.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BusComp.Mix"), EffectsRackType.BusComp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BusCompMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BusComp.InputGain"), EffectsRackType.BusComp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BusCompInputGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BusComp.Threshold"), EffectsRackType.BusComp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BusCompThreshold", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BusComp.MakeUp"), EffectsRackType.BusComp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BusCompMakeUp", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BusComp.ScHpfFreq"), EffectsRackType.BusComp, null);
                // ScHpfFreq keeps the same spelling in the id and in the BusCompScHpfFreq function
                // name.
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BusCompScHpfFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The de-esser ids use full words where the function names shorten or change them:
                // Threshold pairs with DeEsserThresh and Freq with DeEsserFiltFreq. Ratio keeps
                // its name.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DeEsser.Threshold"), EffectsRackType.DeEsser, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DeEsserThresh", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DeEsser.Ratio"), EffectsRackType.DeEsser, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DeEsserRatio", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DeEsser.Freq"), EffectsRackType.DeEsser, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DeEsserFiltFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Dynamic EQ types are generated from FxGroups.DynamicEQEffectsRackTypes. Each one
                // has only per-band parameters and no whole-effect group.
                foreach (EffectsRackType type in FxGroups.DynamicEQEffectsRackTypes)
                {
                    // The band count comes from FxGroups for each type. Each band adds eight
                    // groups, so a type with 4 bands yields 32 groups.
                    int numBands = FxGroups.GetDynamicEQNumBands(type);
                    string name = FxGroups.GetDynamicEQTypeName(type);
                    string baseName = "FXParamsFunctions." + name;

                    // Bands are 1-based, both in the id segment and in the index. A band count of
                    // 0 or less adds nothing for that type.
                    for (int i = 1; i <= numBands; ++i)
                    {
                        // The band id prefix has the form FXParamsFunctions.<name>.<band>. The
                        // eight parameter names are appended to it.
                        string baseBand = baseName + "." + i.ToString();

                        // These calls build each group inline instead of through fx. Each one
                        // pairs an id suffix with the function of the same name, prefixed by the
                        // type name, at index i. For example, band 3 gives ….3.Freq mapped to name
                        // + "Freq" at index 3. The order of the eight calls fixes the order in
                        // which the groups are created.
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Freq"), type, null), name + "Freq", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Q"), type, null), name + "Q", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                        // StaticGain and Gain are separate parameters, each with its own function
                        // name, and both use the band index.
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".StaticGain"), type, null), name + "StaticGain", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Gain"), type, null), name + "Gain", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                        // Threshold and Ratio, followed by Attack and Release, complete the set of
                        // eight groups per band.
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Threshold"), type, null), name + "Threshold", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Ratio"), type, null), name + "Ratio", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Attack"), type, null), name + "Attack", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                        GroupBuilderNetworkLocationHelpers.AddFunction(new EffectFunctionGroup(s.ToFunctionGroupId(baseBand + ".Release"), type, null), name + "Release", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                    }
                }

                // The function generator's ids use FuncGen, but its function names use Generator:
                // Gain pairs with GeneratorGain and Freq with GeneratorFrequency.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FuncGen.Gain"), EffectsRackType.FuncGen, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "GeneratorGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FuncGen.Freq"), EffectsRackType.FuncGen, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "GeneratorFrequency", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Four chorus types follow. Vocal and stereo have four parameters each (Mix,
                // ModRate, ModDepth, Width), guitar adds three tone controls, and band split has
                // eight of its own. All of them use index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusVocal.Mix"), EffectsRackType.ChorusVocal, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusVocalMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusVocal.ModRate"), EffectsRackType.ChorusVocal, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusVocalModRate", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusVocal.ModDepth"), EffectsRackType.ChorusVocal, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusVocalModDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusVocal.Width"), EffectsRackType.ChorusVocal, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusVocalWidth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The stereo chorus repeats the vocal chorus's four parameters. Only the type, the
                // id segment and the name prefix change.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusStereo.Mix"), EffectsRackType.ChorusStereo, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusStereoMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusStereo.ModRate"), EffectsRackType.ChorusStereo, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusStereoModRate", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusStereo.ModDepth"), EffectsRackType.ChorusStereo, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusStereoModDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusStereo.Width"), EffectsRackType.ChorusStereo, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusStereoWidth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The guitar chorus starts with the same four parameters as the other choruses.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.Mix"), EffectsRackType.ChorusGuitar, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.ModRate"), EffectsRackType.ChorusGuitar, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarModRate", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.ModDepth"), EffectsRackType.ChorusGuitar, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarModDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.Width"), EffectsRackType.ChorusGuitar, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarWidth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // ToneLow, ToneMid and ToneHigh are separate whole-effect functions at index 0.
                // They are not indexed bands.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.ToneLow"), EffectsRackType.ChorusGuitar, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarToneLow", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.ToneMid"), EffectsRackType.ChorusGuitar, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarToneMid", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusGuitar.ToneHigh"), EffectsRackType.ChorusGuitar, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusGuitarToneHigh", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Band split chorus: Mix, then a ModRate and ModDepth pair for each of Low, Mid
                // and High, then BandMix. The band is part of the function name and every group
                // uses index 0, unlike the multi-band compressor, which indexes its bands.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.Mix"), EffectsRackType.ChorusBandSplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModRateLow"), EffectsRackType.ChorusBandSplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModRateLow", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModDepthLow"), EffectsRackType.ChorusBandSplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModDepthLow", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModRateMid"), EffectsRackType.ChorusBandSplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModRateMid", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModDepthMid"), EffectsRackType.ChorusBandSplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModDepthMid", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModRateHigh"), EffectsRackType.ChorusBandSplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModRateHigh", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.ModDepthHigh"), EffectsRackType.ChorusBandSplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitModDepthHigh", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // BandMix is the last of the eight band split chorus parameters.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ChorusBandSplit.BandMix"), EffectsRackType.ChorusBandSplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ChorusBandSplitBandMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The classic phaser has six whole-effect parameters. Poles and Frequency are
                // specific to it; the other four match the names used by the chorus and flanger
                // blocks.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.Mix"), EffectsRackType.PhaserClassic, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.Poles"), EffectsRackType.PhaserClassic, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicPoles", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.Frequency"), EffectsRackType.PhaserClassic, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicFrequency", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.Feedback"), EffectsRackType.PhaserClassic, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicFeedback", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.ModRate"), EffectsRackType.PhaserClassic, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicModRate", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PhaserClassic.ModDepth"), EffectsRackType.PhaserClassic, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PhaserClassicModDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Four flanger types follow: Classic with four parameters, Envelope with five,
                // Bandsplit with four and Panning with six. All of them use index 0. The Bandsplit
                // spelling here has a lowercase s, while the chorus uses BandSplit; each is passed
                // as written.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerClassic.Mix"), EffectsRackType.FlangerClassic, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerClassicMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerClassic.ModRate"), EffectsRackType.FlangerClassic, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerClassicModRate", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerClassic.ModDepth"), EffectsRackType.FlangerClassic, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerClassicModDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerClassic.Feedback"), EffectsRackType.FlangerClassic, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerClassicFeedback", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The envelope flanger has no ModRate group. It adds Threshold and Sensitivity
                // after Mix, ModDepth and Feedback.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerEnvelope.Mix"), EffectsRackType.FlangerEnvelope, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerEnvelopeMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerEnvelope.ModDepth"), EffectsRackType.FlangerEnvelope, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerEnvelopeModDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerEnvelope.Feedback"), EffectsRackType.FlangerEnvelope, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerEnvelopeFeedback", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerEnvelope.Threshold"), EffectsRackType.FlangerEnvelope, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerEnvelopeThreshold", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerEnvelope.Sensitivity"), EffectsRackType.FlangerEnvelope, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerEnvelopeSensitivity", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Bandsplit uses the same four parameters as the classic flanger, with one flanger
                // type despite its name; there is no per-band loop.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerBandsplit.Mix"), EffectsRackType.FlangerBandsplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerBandsplitMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerBandsplit.ModRate"), EffectsRackType.FlangerBandsplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerBandsplitModRate", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerBandsplit.ModDepth"), EffectsRackType.FlangerBandsplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerBandsplitModDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerBandsplit.Feedback"), EffectsRackType.FlangerBandsplit, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerBandsplitFeedback", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The panning flanger adds PanRate and PanDepth after the four parameters it
                // shares with the classic flanger.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.Mix"), EffectsRackType.FlangerPanning, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.ModRate"), EffectsRackType.FlangerPanning, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningModRate", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.ModDepth"), EffectsRackType.FlangerPanning, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningModDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.Feedback"), EffectsRackType.FlangerPanning, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningFeedback", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.PanRate"), EffectsRackType.FlangerPanning, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningPanRate", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FlangerPanning.PanDepth"), EffectsRackType.FlangerPanning, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FlangerPanningPanDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The DeNoiser threshold is a single whole-effect value at index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DeNoiser.Threshold"), EffectsRackType.DeNoiser, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DeNoiserThreshold", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The six gain ids are numbered 1 to 6, and the index is taken as i - 1. Gain1
                // maps to index 0 and Gain6 to index 5. Gain1 therefore shares index 0 with the
                // threshold, but under the DeNoiserGain function name.
                for (int i = 1; i <= 6; ++i)
                {
                    // The gain number is appended directly to Gain with no dot, for example
                    // FXParamsFunctions.DeNoiser.Gain3, unlike the dotted band segments used by
                    // the EQ blocks.
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DeNoiser.Gain" + i.ToString()), EffectsRackType.DeNoiser, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DeNoiserGain", AssignerRegularity.PerRack, 0, i - 1, AssignerFunctionLocation.AudioServer);
                }

                // The listen mic compressor has three whole-effect parameters at index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ListenMicComp.Mix"), EffectsRackType.ListenMicComp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ListenMicCompMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ListenMicComp.Amount"), EffectsRackType.ListenMicComp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ListenMicCompAmount", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ListenMicComp.MakeUp"), EffectsRackType.ListenMicComp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ListenMicCompMakeUp", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The pitch shifter has five parameters at index 0. Its Pitch.Fine group extends
                // the Pitch id with an extra segment.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PitchShifter.Mix"), EffectsRackType.PitchShifter, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PitchShifterMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PitchShifter.Pitch"), EffectsRackType.PitchShifter, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PitchShifterPitch", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The function name PitchShifterPitch.Fine contains a dot, unlike nearly every
                // other function name here; the TfAnalyser names are the only other ones. It is
                // passed exactly as written.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PitchShifter.Pitch.Fine"), EffectsRackType.PitchShifter, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PitchShifterPitch.Fine", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PitchShifter.Delay"), EffectsRackType.PitchShifter, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PitchShifterDelay", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PitchShifter.Feedback"), EffectsRackType.PitchShifter, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PitchShifterFeedback", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The Vhd ids pair with EffectsRackType.VHD, which is written in a different case.
                // Input pairs with VhdInGain and Output with VhdOutGain, while Effect, Curve and
                // Order keep their names.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Vhd.Input"), EffectsRackType.VHD, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "VhdInGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Vhd.Effect"), EffectsRackType.VHD, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "VhdEffect", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Vhd.Curve"), EffectsRackType.VHD, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "VhdCurve", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Vhd.Order"), EffectsRackType.VHD, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "VhdOrder", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Vhd.Output"), EffectsRackType.VHD, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "VhdOutGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The transient shaper has four whole-effect parameters. Every id suffix matches
                // the end of its function name.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TransientShaper.Gain"), EffectsRackType.TransientShaper, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TransientShaperGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TransientShaper.Amount"), EffectsRackType.TransientShaper, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TransientShaperAmount", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TransientShaper.Speed"), EffectsRackType.TransientShaper, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TransientShaperSpeed", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TransientShaper.OutGain"), EffectsRackType.TransientShaper, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TransientShaperOutGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The enhancer has eight parameters: input gain, then a low-frequency cutoff,
                // drive and amount, the same three for high frequency, and output gain. All are at
                // index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.InGain"), EffectsRackType.Enhancer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerInGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.LfCutOff"), EffectsRackType.Enhancer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerLfCutOff", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.LfDrive"), EffectsRackType.Enhancer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerLfDrive", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.LfAmount"), EffectsRackType.Enhancer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerLfAmount", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.HfCutOff"), EffectsRackType.Enhancer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerHfCutOff", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.HfDrive"), EffectsRackType.Enhancer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerHfDrive", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.HfAmount"), EffectsRackType.Enhancer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerHfAmount", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Enhancer.OutGain"), EffectsRackType.Enhancer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "EnhancerOutGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The FFT analyser has a single Offset group at index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.FFTAnalyser.Offset"), EffectsRackType.FFTAnalyser, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "FFTAnalyserOffset", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The gated reverb has seven parameters: Mix, three verb controls, then three gate
                // timing and threshold controls. All are at index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.Mix"), EffectsRackType.ReverbGated, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.VerbSize"), EffectsRackType.ReverbGated, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedVerbSize", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.VerbDiffusion"), EffectsRackType.ReverbGated, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedVerbDiffusion", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.VerbColour"), EffectsRackType.ReverbGated, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedVerbColour", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.GateTime"), EffectsRackType.ReverbGated, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedGateTime", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.GateReleaseTime"), EffectsRackType.ReverbGated, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedGateReleaseTime", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbGated.GateThreshold"), EffectsRackType.ReverbGated, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbGatedGateThreshold", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The plate reverb has eight parameters. Two id suffixes differ from the function
                // name: ErVerbMix pairs with ReverbPlateERVerbMix, and VerbDampLow and
                // VerbDampHigh pair with names spelled Damping.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.Mix"), EffectsRackType.ReverbPlate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.ErVerbMix"), EffectsRackType.ReverbPlate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateERVerbMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbSize"), EffectsRackType.ReverbPlate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbSize", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbDecay"), EffectsRackType.ReverbPlate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbDecay", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbDiffusion"), EffectsRackType.ReverbPlate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbDiffusion", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbDampLow"), EffectsRackType.ReverbPlate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbDampingLow", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbDampHigh"), EffectsRackType.ReverbPlate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbDampingHigh", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbPlate.VerbColour"), EffectsRackType.ReverbPlate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbPlateVerbColour", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Hall reverb types are generated from FxGroups.ReverbHallEffectsRackTypes. Each
                // type gets thirteen whole-effect groups at index 0. In this loop each id suffix
                // matches the end of its function name exactly, including ERVerbMix and
                // VerbDampingLow, unlike the hand-written plate block.
                foreach (EffectsRackType type in FxGroups.ReverbHallEffectsRackTypes)
                {
                    // The hall type name is used both in the id path and as the function-name
                    // prefix for all thirteen groups.
                    string name = FxGroups.GetReverbHallTypeName(type);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".Mix"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Mix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERVerbMix"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERVerbMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".PreDelay"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "PreDelay", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".VerbSize"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "VerbSize", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".VerbDecay"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "VerbDecay", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".VerbDampingLow"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "VerbDampingLow", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".VerbDampingHigh"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "VerbDampingHigh", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    // The five ER parameters (ERSize through ERDampingHigh) follow the seven verb
                    // and mix parameters.
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERSize"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERSize", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERDensity"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERDensity", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERLength"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERLength", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERCurve"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERCurve", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERDampingLow"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERDampingLow", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".ERDampingHigh"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "ERDampingHigh", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);
                }

                // Auto gain types are generated from FxGroups.AutoGainEffectsRackTypes. Each type
                // gets three fixed groups plus one PreGain group per input.
                foreach (EffectsRackType type in FxGroups.AutoGainEffectsRackTypes)
                {
                    // The number of PreGain groups comes from GetAutoGainSize for each type.
                    int numGains = FxGroups.GetAutoGainSize(type);
                    string name = FxGroups.GetAutoGainTypeName(type);

                    // Attack, Release and PostGain apply to the whole effect, at index 0, and are
                    // built before the per-input gains.
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".Attack"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Attack", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".Release"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "Release", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".PostGain"), type, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "PostGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                    // PreGain ids run from 1 to numGains, and the index is i - 1. With numGains =
                    // 4, PreGain1 to PreGain4 map to indexes 0 to 3. If numGains is 0 or less,
                    // only the three fixed groups are built.
                    for (int i = 1; i <= numGains; ++i)
                    {
                        fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions." + name + ".PreGain" + i.ToString()), type, null);
                        // PreGain1 takes index 0, the same number that Attack, Release and
                        // PostGain use, but it uses the separate name + "PreGain" function.
                        GroupBuilderNetworkLocationHelpers.AddFunction(fx, name + "PreGain", AssignerRegularity.PerRack, 0, i - 1, AssignerFunctionLocation.AudioServer);
                    }
                }

                // The DrawEQ output gain is a single whole-effect value at index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DrawEQ.OutputGain"), EffectsRackType.DrawEQ, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DrawEQOutputGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Unlike the graphic EQ, this loop runs from 0 to 31. The id number is appended to
                // Gain with no dot and equals the index, so Gain0 maps to index 0 and Gain31 to
                // index 31. Gain0 shares index 0 with the output gain, under the DrawEQGain
                // function name.
                for (int i = 0; i < 32; ++i)
                {
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.DrawEQ.Gain" + i.ToString()), EffectsRackType.DrawEQ, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "DrawEQGain", AssignerRegularity.PerRack, 0, i, AssignerFunctionLocation.AudioServer);
                }

                // The two crossover frequencies, LowFreq and HighFreq, apply to the whole
                // compressor at index 0, ahead of the per-band groups.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp.LowFreq"), EffectsRackType.MultiBandComp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompLowFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp.HighFreq"), EffectsRackType.MultiBandComp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompHighFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Bands are numbered 1 to 3 in the ids, and the index is i - 1, so band 1 maps to
                // index 0 and band 3 to index 2. Seven parameters per band give 21 groups, or 23
                // in total with the crossovers.
                for (int i = 1; i <= 3; ++i)
                {
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".Threshold"), EffectsRackType.MultiBandComp, null);
                    // The band number is a path segment here, as in …MultiBandComp.2.Threshold at
                    // index 1. It is not appended to the parameter name as in the DeNoiser and
                    // AutoGain blocks.
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompThreshold", AssignerRegularity.PerRack, 0, i - 1, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".Ratio"), EffectsRackType.MultiBandComp, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompRatio", AssignerRegularity.PerRack, 0, i - 1, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".Attack"), EffectsRackType.MultiBandComp, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompAttack", AssignerRegularity.PerRack, 0, i - 1, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".Release"), EffectsRackType.MultiBandComp, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompRelease", AssignerRegularity.PerRack, 0, i - 1, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".Knee"), EffectsRackType.MultiBandComp, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompKnee", AssignerRegularity.PerRack, 0, i - 1, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".MaxGR"), EffectsRackType.MultiBandComp, null);
                    // MaxGR and MakeUp end the seven-parameter set for each band.
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompMaxGR", AssignerRegularity.PerRack, 0, i - 1, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiBandComp." + i.ToString() + ".MakeUp"), EffectsRackType.MultiBandComp, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiBandCompMakeUp", AssignerRegularity.PerRack, 0, i - 1, AssignerFunctionLocation.AudioServer);
                }

                // The rack gate has seven whole-effect parameters at index 0. Each id suffix
                // matches the end of its function name.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.Threshold"), EffectsRackType.RackGate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateThreshold", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.Range"), EffectsRackType.RackGate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateRange", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.HpfFreq"), EffectsRackType.RackGate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateHpfFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.LpfFreq"), EffectsRackType.RackGate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateLpfFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.Attack"), EffectsRackType.RackGate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateAttack", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.Release"), EffectsRackType.RackGate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateRelease", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.RackGate.Hold"), EffectsRackType.RackGate, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "RackGateHold", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The degen reverb has eight parameters. Its function names all end in Function,
                // unlike every other block, and Size pairs with ReverbDegenRoomSizeFunction. All
                // use index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.Mix"), EffectsRackType.ReverbDegen, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenMixFunction", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.PreDelay"), EffectsRackType.ReverbDegen, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenPreDelayFunction", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.Size"), EffectsRackType.ReverbDegen, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenRoomSizeFunction", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.Damping"), EffectsRackType.ReverbDegen, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenDampingFunction", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.Texture"), EffectsRackType.ReverbDegen, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenTextureFunction", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.Amount"), EffectsRackType.ReverbDegen, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenAmountFunction", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.HpfFreq"), EffectsRackType.ReverbDegen, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenHpfFreqFunction", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.ReverbDegen.LpfFreq"), EffectsRackType.ReverbDegen, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "ReverbDegenLpfFreqFunction", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The Lissajous phase scope has one group, Zoom, at index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.LissajousPhaseScope.Zoom"), EffectsRackType.LissajousPhaseScope, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "LissajousPhaseScopeZoom", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Parametric EQ types are built from FxGroups.ParametricEQEffectsRackTypes. Their
                // ids use the FXMultiParamsFunctions prefix, not the FXParamsFunctions prefix used
                // by every other block. Per band they build a parent group and Freq, Gain and Q
                // groups, and after the bands they add one FFT overlay pair per type.
                foreach (EffectsRackType type in FxGroups.ParametricEQEffectsRackTypes)
                {
                    string name = FxGroups.GetParametricEQTypeName(type);
                    // The band count comes from FxGroups for each type. If it is 0 or less, the
                    // band loop is skipped and only the FFT overlay groups are built for that
                    // type.
                    int numBands = FxGroups.GetParametricEQNumBands(type);

                    // Bands are 1-based, and b is used both as the id segment and as the index of
                    // the Freq, Gain and Q functions.
                    for (int b = 1; b <= numBands; b++)
                    {
                        // The first and last bands are trim bands. With numBands = 5, bands 1 and
                        // 5 are trim and bands 2 to 4 are full bands. With numBands = 1, the
                        // single band is both first and last, so it is trim.
                        bool isTrimBand = ((b == 1) || (b == numBands));

                        // The per-band parent is created with no function of its own, and the Freq
                        // group is attached to it below.
                        fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + "." + b.ToString()), type, null);

                        // Freq is built for every band, trim or not, so each band keeps a
                        // frequency mapping.
                        EffectFunctionGroup freq = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + "." + b.ToString() + ".Freq"), type, null);
                        // The Freq group is attached to the band parent with "Page" as the second
                        // argument, while the FFT overlay child below is attached with null.
                        fx.AddFunctionGroup(freq, "Page");
                        // The Freq function takes the band number as its index, for example name +
                        // "Freq" at index 3 for band 3.
                        GroupBuilderNetworkLocationHelpers.AddFunction(freq, name + "Freq", AssignerRegularity.PerRack, 0, b, AssignerFunctionLocation.AudioServer);
                        // LedOnId is added after the parameter function. The same order is used
                        // for Gain, Q and the FFT overlay.
                        freq.AddFunction(LedOnId);

                        EffectFunctionGroup gain = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + "." + b.ToString() + ".Gain"), type, null);
                        // Trim bands get no Gain function at all. A display function id made from
                        // a single-space string takes its place.
                        if (isTrimBand)
                        {
                            gain.AddFunction(CommonFunctionStore.GetDisplayFunctionId(" "));
                        }
                        else
                        {
                            // Full bands map Gain to the band number, so with numBands = 5, bands
                            // 2 to 4 get name + "Gain" at indexes 2 to 4.
                            GroupBuilderNetworkLocationHelpers.AddFunction(gain, name + "Gain", AssignerRegularity.PerRack, 0, b, AssignerFunctionLocation.AudioServer);
                        }
                        // LedOnId is added in both branches, so trim and full bands end with the
                        // same entry.
                        gain.AddFunction(LedOnId);

                        EffectFunctionGroup q = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + "." + b.ToString() + ".Q"), type, null);
                        // Q follows the same trim rule as Gain: a single-space display function
                        // for the first and last bands, and the name + "Q" function at index b for
                        // the others.
                        if (isTrimBand)
                        {
                            q.AddFunction(CommonFunctionStore.GetDisplayFunctionId(" "));
                        }
                        else
                        {
                            GroupBuilderNetworkLocationHelpers.AddFunction(q, name + "Q", AssignerRegularity.PerRack, 0, b, AssignerFunctionLocation.AudioServer);
                        }
                        // This is the last step for each band. It completes Q the same way as Freq
                        // and Gain.
                        q.AddFunction(LedOnId);
                    }

                    // After the band loop, each parametric EQ type gets one FFT overlay parent
                    // with a single Offset child.
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + ".FFTOverlay"), type, null);
                    FunctionGroup fftOverlay = new EffectFunctionGroup(s.ToFunctionGroupId("FXMultiParamsFunctions." + name + ".FFTOverlay.Offset"), type, null);
                    // The overlay offset is a whole-effect parameter at index 0, followed by
                    // LedOnId as in the band groups.
                    GroupBuilderNetworkLocationHelpers.AddFunction(fftOverlay, name + "FFTOverlayOffset", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);
                    fftOverlay.AddFunction(LedOnId);
                    // The overlay child is attached with null as the second argument, where the
                    // band Freq groups pass "Page".
                    fx.AddFunctionGroup(fftOverlay, null);
                }

                // The amp cab has eight whole-effect parameters, from PreGain through PostGain,
                // all at index 0, and each id suffix matches the end of its function name.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.PreGain"), EffectsRackType.AmpCab, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabPreGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.Buzz"), EffectsRackType.AmpCab, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabBuzz", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.Punch"), EffectsRackType.AmpCab, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabPunch", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.Crunch"), EffectsRackType.AmpCab, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabCrunch", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.Drive"), EffectsRackType.AmpCab, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabDrive", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.Low"), EffectsRackType.AmpCab, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabLow", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.High"), EffectsRackType.AmpCab, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabHigh", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AmpCab.PostGain"), EffectsRackType.AmpCab, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AmpCabPostGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The bass amp has seven parameters: Drive, Presence and Blend, then three tone
                // controls, then PostGain. All are at index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Drive"), EffectsRackType.BassAmp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpDrive", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Presence"), EffectsRackType.BassAmp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpPresence", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Blend"), EffectsRackType.BassAmp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpBlend", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Bass"), EffectsRackType.BassAmp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpBass", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Mid"), EffectsRackType.BassAmp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpMid", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.Treble"), EffectsRackType.BassAmp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpTreble", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.BassAmp.PostGain"), EffectsRackType.BassAmp, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BassAmpPostGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The tape echo has eight parameters. Time is the only id that differs from its
                // function name: it pairs with TapeEchoDspDelayTime, following the delay naming
                // used above.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Mix"), EffectsRackType.TapeEcho, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Time"), EffectsRackType.TapeEcho, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoDspDelayTime", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Repeats"), EffectsRackType.TapeEcho, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoRepeats", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.WowAndFlutter"), EffectsRackType.TapeEcho, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoWowAndFlutter", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Drive"), EffectsRackType.TapeEcho, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoDrive", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Bass"), EffectsRackType.TapeEcho, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoBass", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.Treble"), EffectsRackType.TapeEcho, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoTreble", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TapeEcho.OutputGain"), EffectsRackType.TapeEcho, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TapeEchoOutputGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The ping-pong delay has five parameters. Delay pairs with
                // PingPongDelayDspDelayTime, while DelayTimeOffset keeps its own full name.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PingPongDelay.Mix"), EffectsRackType.PingPongDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PingPongDelayMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PingPongDelay.Delay"), EffectsRackType.PingPongDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PingPongDelayDspDelayTime", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PingPongDelay.DelayTimeOffset"), EffectsRackType.PingPongDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PingPongDelayDelayTimeOffset", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PingPongDelay.Feedback"), EffectsRackType.PingPongDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PingPongDelayFeedback", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PingPongDelay.Width"), EffectsRackType.PingPongDelay, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PingPongDelayWidth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The multi-format monitoring ids Crossover and Level pair with function names
                // that carry a BassMgmt segment, MultiFormatMonitoringBassMgmtCrossover and
                // MultiFormatMonitoringBassMgmtLevel.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiFormatMonitoring.Crossover"), EffectsRackType.MultiFormatMonitoring, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiFormatMonitoringBassMgmtCrossover", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.MultiFormatMonitoring.Level"), EffectsRackType.MultiFormatMonitoring, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "MultiFormatMonitoringBassMgmtLevel", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Auto BPM has five parameters: two filter frequencies, sensitivity, and the
                // minimum and maximum BPM. All are at index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoBpm.HpfFreq"), EffectsRackType.AutoBpm, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoBpmHpfFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoBpm.LpfFreq"), EffectsRackType.AutoBpm, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoBpmLpfFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoBpm.Sensitivity"), EffectsRackType.AutoBpm, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoBpmSensitivity", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoBpm.MinBpm"), EffectsRackType.AutoBpm, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoBpmMinBpm", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoBpm.MaxBpm"), EffectsRackType.AutoBpm, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoBpmMaxBpm", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // SubGain and LfBoost apply to the whole sub synth, at index 0, ahead of the four
                // numbered bands.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SubSynth.SubGain"), EffectsRackType.SubSynth, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SubSynthSubGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SubSynth.LfBoost"), EffectsRackType.SubSynth, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SubSynthLfBoost", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Bands are numbered 1 to 4 in the ids. dspTap converts to the 0-based index, so
                // tap 1 maps to index 0 and tap 4 to index 3. Three parameters per tap give 12
                // groups.
                for (int tap = 1; tap <= 4; ++tap)
                {
                    int dspTap = tap - 1;

                    // The tap number is a path segment, as in …SubSynth.2.BandGain mapped to
                    // SubSynthBandGain at index 1.
                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SubSynth." + tap.ToString() + ".BandGain"), EffectsRackType.SubSynth, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SubSynthBandGain", AssignerRegularity.PerRack, 0, dspTap, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SubSynth." + tap.ToString() + ".BandCentreFreq"), EffectsRackType.SubSynth, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SubSynthBandCentreFreq", AssignerRegularity.PerRack, 0, dspTap, AssignerFunctionLocation.AudioServer);

                    fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SubSynth." + tap.ToString() + ".BandWidth"), EffectsRackType.SubSynth, null);
                    GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SubSynthBandWidth", AssignerRegularity.PerRack, 0, dspTap, AssignerFunctionLocation.AudioServer);
                }

                // Auto pan has five parameters. Its Rate id pairs with AutoPanDspDelayTime, the
                // delay-time name used elsewhere, rather than with a name containing Rate.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoPan.Offset"), EffectsRackType.AutoPan, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoPanOffset", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoPan.Width"), EffectsRackType.AutoPan, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoPanWidth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoPan.Rate"), EffectsRackType.AutoPan, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoPanDspDelayTime", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoPan.Steps"), EffectsRackType.AutoPan, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoPanSteps", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.AutoPan.Smoothing"), EffectsRackType.AutoPan, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "AutoPanSmoothing", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The transfer function analyser uses the id segment TfAnalyser and
                // EffectsRackType.TransferFunctionAnalyser. All four of its function names contain
                // a dot after TfAnalyser, and they are passed exactly as written.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TfAnalyser.IrAveLen"), EffectsRackType.TransferFunctionAnalyser, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TfAnalyser.IrAveLen", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TfAnalyser.RefDelay"), EffectsRackType.TransferFunctionAnalyser, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TfAnalyser.RefDelay", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TfAnalyser.TfAveLen"), EffectsRackType.TransferFunctionAnalyser, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TfAnalyser.TfAveLen", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.TfAnalyser.RefThresh"), EffectsRackType.TransferFunctionAnalyser, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "TfAnalyser.RefThresh", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The signal detector has two groups: Threshold, and Bypass, which is mapped
                // through AddFunction like any other parameter. Both are at index 0.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SignalDetector.Threshold"), EffectsRackType.SignalDetector, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SignalDetectorThreshold", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.SignalDetector.Bypass"), EffectsRackType.SignalDetector, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "SignalDetectorBypass", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // Blitzer has twelve whole-effect parameters covering gain, timing, saturation,
                // filter, bell EQ and mix controls. All are at index 0, and each id suffix matches
                // the end of its function name.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.InputGain"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerInputGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.OutputGain"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerOutputGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.Attack"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerAttack", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.Release"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerRelease", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.AttackMod"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerAttackMod", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.Saturation"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerSaturation", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.HpfFreq"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerHpfFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // BellFreq, BellGain and BellQ are three separate functions at index 0; they are
                // not an indexed band.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.BellFreq"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerBellFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.BellGain"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerBellGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.BellQ"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerBellQ", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.DryTrim"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerDryTrim", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.Blitzer.WetMix"), EffectsRackType.Blitzer, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "BlitzerWetMix", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                // The last block: the PSE id segment and function prefix pair with
                // EffectsRackType.PrimarySourceExpander. It has six parameters, all at index 0,
                // which finish the set for this specifier before the loop moves to the next one.
                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.DuckGain"), EffectsRackType.PrimarySourceExpander, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSEDuckGain", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.ExtKeyDly"), EffectsRackType.PrimarySourceExpander, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSEExtKeyDly", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.Thresh"), EffectsRackType.PrimarySourceExpander, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSEThresh", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.Depth"), EffectsRackType.PrimarySourceExpander, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSEDepth", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.LpfFreq"), EffectsRackType.PrimarySourceExpander, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSELpfFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);

                fx = new EffectFunctionGroup(s.ToFunctionGroupId("FXParamsFunctions.PSE.HpfFreq"), EffectsRackType.PrimarySourceExpander, null);
                GroupBuilderNetworkLocationHelpers.AddFunction(fx, "PSEHpfFreq", AssignerRegularity.PerRack, 0, 0, AssignerFunctionLocation.AudioServer);
            }

        }
    }
}
