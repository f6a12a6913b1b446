/*
 * Builds the assigner functions for insert effect racks on the small screen. One method gathers
 * function group specifiers for every path regularity that has two inserts and passes them to an
 * InsertEffectGroupSelector, together with a table that maps each EffectsRackType to a text key.
 * The other method has the shape of an InsertRackObjectBuilder event handler: it reads the rack
 * type, regularity and regular from the event arguments and creates the extra functions that only
 * some rack types have. These are tempo-tap, enum cycle and momentary switch functions. Neither
 * method keeps a reference to what it constructs, so all of their effect lies in the constructors
 * they call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.TempoTapTimer;
using PRIRORA.ViewModel;
using PRIRORA.UIConfig;

namespace SmallScreen
{
    partial class StubOptionsActivityQueue : GroupBuilder
    {
        /// <summary>
        /// Sets up the insert effect selector for every regularity with two inserts. The results
        /// are discarded, so the selector's constructor must do whatever is needed with them.
        /// </summary>
        private void Increase()
        {
            // The query is lazy and runs only once, at the ToArray call below. It keeps only
            // regularities for which HasTwoInserts returns true and flattens their specifiers into
            // one sequence, always asking with null, null, 0, null. If no regularity passes the
            // filter, the selector receives an empty array.
            IEnumerable<FunctionGroupSpecifier> functionGroup = PathRegularityConfig.AllPathRegularities
                .Where(r => PathRegularityConfig.HasTwoInserts(r))
                .SelectMany(r => GetFunctionGroupSpecifiers(r, null, null, 0, null));
            // The three lambdas are identical: each maps a regularity to its specifiers with the
            // same fixed arguments as the query above. The dictionary is built with a collection
            // initializer, which calls Add for each entry. Listing an EffectsRackType twice
            // therefore throws ArgumentException when this method runs. Any rack type added to the
            // enum needs its own entry here if the selector is to have a key for it.
            new InsertEffectGroupSelector(functionGroup.ToArray(),
                r => GetFunctionGroupSpecifiers(r, null, null, 0, null),
                r => GetFunctionGroupSpecifiers(r, null, null, 0, null),
                "ControlTilePathEncodersFunctions.InsertPage", "EffectGroup",
                r => GetFunctionGroupSpecifiers(r, null, null, 0, null),
                new Dictionary<EffectsRackType, string>
                {
                    { EffectsRackType.NONE, "ControlTilePathEncodersFunctions.Ins.NoEffect" },
                    { EffectsRackType.DYNAMIC_EQ, "ControlTilePathEncodersFunctions.Ins.DynamicEQ" },
                    { EffectsRackType.DYNAMIC_EQ_2, "ControlTilePathEncodersFunctions.Ins.DynamicEQ2" },
                    { EffectsRackType.DYNAMIC_EQ_1, "ControlTilePathEncodersFunctions.Ins.DynamicEQ1" },
                    { EffectsRackType.AUTOGAIN4, "ControlTilePathEncodersFunctions.Ins.AutoGain4" },
                    { EffectsRackType.AUTOGAIN8, "ControlTilePathEncodersFunctions.Ins.AutoGain8" },
                    { EffectsRackType.AUTOGAIN12, "ControlTilePathEncodersFunctions.Ins.AutoGain12" },
                    { EffectsRackType.AUTOGAIN16, "ControlTilePathEncodersFunctions.Ins.AutoGain16" },
                    { EffectsRackType.AUTOGAIN24, "ControlTilePathEncodersFunctions.Ins.AutoGain24" },
                    { EffectsRackType.FPP_O, "ControlTilePathEncodersFunctions.Ins.FPPO" },
                    { EffectsRackType.RACK_GATE, "ControlTilePathEncodersFunctions.Ins.RackGate" },
                    { EffectsRackType.DEGENERATIVE_REVERB, "ControlTilePathEncodersFunctions.Ins.DegenerativeReverb" },
                    { EffectsRackType.FUNC_GEN, "ControlTilePathEncodersFunctions.Ins.FuncGen" },
                    { EffectsRackType.REVERB_HALL, "ControlTilePathEncodersFunctions.Ins.ReverbHall" },
                    { EffectsRackType.REVERB_HALL_RECORDING_ROOM, "ControlTilePathEncodersFunctions.Ins.ReverbHallRecordingRoom" },
                    { EffectsRackType.REVERB_HALL_STADIUM, "ControlTilePathEncodersFunctions.Ins.ReverbHallStadium" },
                    { EffectsRackType.REVERB_HALL_CATHEDRAL, "ControlTilePathEncodersFunctions.Ins.ReverbHallCathedral" },
                    { EffectsRackType.REVERB_HALL_TIGHT, "ControlTilePathEncodersFunctions.Ins.ReverbHallTight" },
                    { EffectsRackType.REVERB_HALL_AMBIENT, "ControlTilePathEncodersFunctions.Ins.ReverbHallAmbient" },
                    { EffectsRackType.GATED_REVERB, "ControlTilePathEncodersFunctions.Ins.GatedReverb" },
                    { EffectsRackType.LE_VERB, "ControlTilePathEncodersFunctions.Ins.LeVerb" },
                    { EffectsRackType.PLATE_VERB, "ControlTilePathEncodersFunctions.Ins.PlateVerb" },
                    { EffectsRackType.GEQ, "ControlTilePathEncodersFunctions.Ins.GEQ" },
                    { EffectsRackType.MEQ8, "ControlTilePathEncodersFunctions.Ins.MEQ8" },
                    { EffectsRackType.MEQ16, "ControlTilePathEncodersFunctions.Ins.MEQ16" },
                    { EffectsRackType.MEQ24, "ControlTilePathEncodersFunctions.Ins.MEQ24" },
                    { EffectsRackType.DRAW_EQ, "ControlTilePathEncodersFunctions.Ins.DrawEQ" },
                    { EffectsRackType.PARAMETRIC_EQ, "ControlTilePathEncodersFunctions.Ins.ParametricEQ" },
                    { EffectsRackType.PARAMETRIC_6EQ, "ControlTilePathEncodersFunctions.Ins.Parametric6EQ" },
                    { EffectsRackType.SIMPLE_DELAY, "ControlTilePathEncodersFunctions.Ins.SimpleDelay" },
                    { EffectsRackType.SHORT_SIMPLE_DELAY, "ControlTilePathEncodersFunctions.Ins.ShortSimpleDelay" },
                    { EffectsRackType.MULTI_TAP_DELAY, "ControlTilePathEncodersFunctions.Ins.MultiTapDelay" },
                    { EffectsRackType.MULTI4_TAP_DELAY, "ControlTilePathEncodersFunctions.Ins.Multi4TapDelay" },
                    { EffectsRackType.MULTI2_TAP_DELAY, "ControlTilePathEncodersFunctions.Ins.Multi2TapDelay" },
                    { EffectsRackType.BUS_COMP, "ControlTilePathEncodersFunctions.Ins.BusComp" },
                    { EffectsRackType.T_SHAPER, "ControlTilePathEncodersFunctions.Ins.TShaper" },
                    { EffectsRackType.DE_ESSER, "ControlTilePathEncodersFunctions.Ins.DeEsser" },
                    { EffectsRackType.BS_CHORUS, "ControlTilePathEncodersFunctions.Ins.BSChorus" },
                    { EffectsRackType.GUITAR_CHORUS, "ControlTilePathEncodersFunctions.Ins.GuitarChorus" },
                    { EffectsRackType.STEREO_CHORUS, "ControlTilePathEncodersFunctions.Ins.StereoChorus" },
                    { EffectsRackType.VOCAL_CHORUS, "ControlTilePathEncodersFunctions.Ins.VocalChorus" },
                    { EffectsRackType.BS_FLANGER, "ControlTilePathEncodersFunctions.Ins.BSFlanger" },
                    { EffectsRackType.CLASSIC_FLANGER, "ControlTilePathEncodersFunctions.Ins.ClassicFlanger" },
                    { EffectsRackType.ENVELOPE_FLANGER, "ControlTilePathEncodersFunctions.Ins.EnvelopeFlanger" },
                    { EffectsRackType.PANNING_FLANGER, "ControlTilePathEncodersFunctions.Ins.PanningFlanger" },
                    { EffectsRackType.CLASSIC_PHASER, "ControlTilePathEncodersFunctions.Ins.ClassicPhaser" },
                    { EffectsRackType.DE_NOISER, "ControlTilePathEncodersFunctions.Ins.DeNoiser" },
                    { EffectsRackType.PITCH_SHIFTER, "ControlTilePathEncodersFunctions.Ins.PitchShifter" },
                    { EffectsRackType.VHD, "ControlTilePathEncodersFunctions.Ins.VHD" },
                    { EffectsRackType.ENHANCER, "ControlTilePathEncodersFunctions.Ins.Enhancer" },
                    { EffectsRackType.LMC, "ControlTilePathEncodersFunctions.Ins.LMC" },
                    { EffectsRackType.MB, "ControlTilePathEncodersFunctions.Ins.MultiBandComp" },
                    { EffectsRackType.FENLEDEX, "ControlTilePathEncodersFunctions.Ins.FenledexMeter" },
                    { EffectsRackType.LISSAJOUS_PHASE_SCOPE, "ControlTilePathEncodersFunctions.Ins.LissajousPhaseScope" },
                    { EffectsRackType.JELLYFISH_PHASE_SCOPE, "ControlTilePathEncodersFunctions.Ins.JellyfishPhaseScope" },
                    { EffectsRackType.AMP_CAB, "ControlTilePathEncodersFunctions.Ins.AmpCab" },
                    { EffectsRackType.BASS_AMP, "ControlTilePathEncodersFunctions.Ins.BassAmp" },
                    { EffectsRackType.TAPE_ECHO, "ControlTilePathEncodersFunctions.Ins.TapeEcho" },
                    { EffectsRackType.PING_PONG_DELAY, "ControlTilePathEncodersFunctions.Ins.PingPongDelay" },
                    { EffectsRackType.STEREO_MONITORING, "ControlTilePathEncodersFunctions.Ins.StereoMonitoring" },
                    { EffectsRackType.MULTI_FORMAT_MONITORING, "ControlTilePathEncodersFunctions.Ins.MultiFormatMonitoring" },
                    { EffectsRackType.AUTO_BPM, "ControlTilePathEncodersFunctions.Ins.AutoBpm" },
                    { EffectsRackType.SUB_SYNTH, "ControlTilePathEncodersFunctions.Ins.SubSynth" },
                    { EffectsRackType.AUTO_PAN, "ControlTilePathEncodersFunctions.Ins.AutoPan" },
                    { EffectsRackType.TF_ANALYSER, "ControlTilePathEncodersFunctions.Ins.TfAnalyser" },
                    { EffectsRackType.SIGNAL_DETECTOR, "ControlTilePathEncodersFunctions.Ins.SignalDetector" },
                    { EffectsRackType.BLITZER, "ControlTilePathEncodersFunctions.Ins.Blitzer" },
                    { EffectsRackType.PSE, "ControlTilePathEncodersFunctions.Ins.PSE" },
                });
        }

        /// <summary>
        /// Runs once per built rack and adds functions only for the rack types tested below; any
        /// other type adds nothing. Each test is a separate if rather than an else-if, and each one
        /// compares RackType with a different enum member. Every function is keyed by the same
        /// Regularity and Regular from the event arguments. Only currentKeywords is read.
        /// </summary>
        private void ExtractBookmark(object queryHeader, InsertRackObjectBuilder.InsertRackObjectBuilderEventArgs currentKeywords)
        {
            // One array is passed as the mode list to every TempoTapFunction created in this call.
            string[] msg_tempoModes = new[] { "Tempo" };
            // Single-delay racks get one tap-tempo function at index 0. Multi-tap racks number
            // their taps from 1 instead.
            if (currentKeywords.RackType == EffectsRackType.SIMPLE_DELAY)
                new TempoTapFunction("TapTempoFunction.SimpleDelayDelayTime", currentKeywords.Regularity, currentKeywords.Regular, 0, msg_tempoModes, "SimpleDelayDelayTime", AssignerFunctionLocation.INTERNAL);
            // Same as the simple delay but with its own function names, so the two rack types stay
            // separate functions.
            if (currentKeywords.RackType == EffectsRackType.SHORT_SIMPLE_DELAY)
                new TempoTapFunction("TapTempoFunction.ShortSimpleDelayDelayTime", currentKeywords.Regularity, currentKeywords.Regular, 0, msg_tempoModes, "ShortSimpleDelayDelayTime", AssignerFunctionLocation.INTERNAL);
            // Creates one tap-tempo function per tap, all with the same names and differing only
            // in the index, which runs from 1 to 6 inclusive.
            if (currentKeywords.RackType == EffectsRackType.MULTI_TAP_DELAY)
                for (int tapN = 1; tapN <= 6; tapN++)
                    new TempoTapFunction("TapTempoFunction.MultiTapDelayDelayTime", currentKeywords.Regularity, currentKeywords.Regular, tapN, msg_tempoModes, "MultiTapDelayDelayTime", AssignerFunctionLocation.INTERNAL);
            // For example, a MULTI4_TAP_DELAY rack gets four functions, with indices 1, 2, 3 and
            // 4.
            if (currentKeywords.RackType == EffectsRackType.MULTI4_TAP_DELAY)
                for (int tapN = 1; tapN <= 4; tapN++)
                    new TempoTapFunction("TapTempoFunction.Multi4TapDelayDelayTime", currentKeywords.Regularity, currentKeywords.Regular, tapN, msg_tempoModes, "Multi4TapDelayDelayTime", AssignerFunctionLocation.INTERNAL);
            // Creates two functions, with indices 1 and 2, following the same pattern as the other
            // multi-tap delays.
            if (currentKeywords.RackType == EffectsRackType.MULTI2_TAP_DELAY)
                for (int tapN = 1; tapN <= 2; tapN++)
                    new TempoTapFunction("TapTempoFunction.Multi2TapDelayDelayTime", currentKeywords.Regularity, currentKeywords.Regular, tapN, msg_tempoModes, "Multi2TapDelayDelayTime", AssignerFunctionLocation.INTERNAL);
            // The enum cycle switch for this rack gets the labels "ER" and "ER Type". Unlike the
            // BUS_COMP switches, it passes null for the value list.
            if (currentKeywords.RackType == EffectsRackType.REVERB_HALL)
                new EnumToSwitch<ReverbHallERType>(new NetworkFunctionId("ReverbHallERType", currentKeywords.Regularity, currentKeywords.Regular, 0, AssignerFunctionLocation.INTERNAL), "ReverbHallERTypeCycle", new[] { "ER", "ER Type" }, null, null, null, null, null, true, false);
            // Created at index 0, like the other delays that have a single time value.
            if (currentKeywords.RackType == EffectsRackType.PING_PONG_DELAY)
                new TempoTapFunction("TapTempoFunction.PingPongDelayDelayTime", currentKeywords.Regularity, currentKeywords.Regular, 0, msg_tempoModes, "PingPongDelayDelayTime", AssignerFunctionLocation.INTERNAL);
            // Created at index 0, with TapeEchoTime as both the name suffix and the target name.
            if (currentKeywords.RackType == EffectsRackType.TAPE_ECHO)
                new TempoTapFunction("TapTempoFunction.TapeEchoTime", currentKeywords.Regularity, currentKeywords.Regular, 0, msg_tempoModes, "TapeEchoTime", AssignerFunctionLocation.INTERNAL);
            // This is the only rack type here that gets more than one kind of function. It gets
            // three enum cycle switches, one each for attack, release and ratio.
            if (currentKeywords.RackType == EffectsRackType.BUS_COMP)
            {
                // The value list is every member of BusCompAttack, as returned by Enum.GetValues.
                // That method orders values by their underlying number, not by where they are
                // declared. The Cast is a no-op on an array that is already typed; ToList copies
                // the values into the list the switch takes. The labels argument is null here.
                new EnumToSwitch<BusCompAttack>(new NetworkFunctionId("BusCompAttack", currentKeywords.Regularity, currentKeywords.Regular, 0, AssignerFunctionLocation.INTERNAL), "BusCompCycleAttack", null, ((BusCompAttack[])Enum.GetValues(typeof(BusCompAttack))).Cast<BusCompAttack>().ToList(), null, null, null, null, true, false);
                // Uses the same pattern as the attack switch, with the full BusCompRelease value
                // list and its own network id and cycle name.
                new EnumToSwitch<BusCompRelease>(new NetworkFunctionId("BusCompRelease", currentKeywords.Regularity, currentKeywords.Regular, 0, AssignerFunctionLocation.INTERNAL), "BusCompCycleRelease", null, ((BusCompRelease[])Enum.GetValues(typeof(BusCompRelease))).Cast<BusCompRelease>().ToList(), null, null, null, null, true, false);
                // Uses the same pattern again, with the full BusCompRatio value list. Adding a
                // member to any of these three enums adds it to that switch's list without
                // changing this code.
                new EnumToSwitch<BusCompRatio>(new NetworkFunctionId("BusCompRatio", currentKeywords.Regularity, currentKeywords.Regular, 0, AssignerFunctionLocation.INTERNAL), "BusCompCycleRatio", null, ((BusCompRatio[])Enum.GetValues(typeof(BusCompRatio))).Cast<BusCompRatio>().ToList(), null, null, null, null, true, false);
            }
            // Creates a latch-to-momentary switch at index 0 for the left-invert function, with a
            // "Momentary." prefixed name.
            if (currentKeywords.RackType == EffectsRackType.STEREO_MONITORING)
                new LatchToMomentarySwitch("StereoMonitoringInvertLeft", currentKeywords.Regularity, currentKeywords.Regular, 0, "Momentary.StereoMonitoringInvertLeft", AssignerFunctionLocation.INTERNAL, true, null);
            // Mirrors the stereo monitoring case, but for the multi-format monitoring rack and
            // with its own function names.
            if (currentKeywords.RackType == EffectsRackType.MULTI_FORMAT_MONITORING)
                new LatchToMomentarySwitch("MultiFormatMonitoringInvertLeft", currentKeywords.Regularity, currentKeywords.Regular, 0, "Momentary.MultiFormatMonitoringInvertLeft", AssignerFunctionLocation.INTERNAL, true, null);
            // AUTO_PAN is the only rack type here outside the delay, reverb, compressor and
            // monitoring groups that gets a tap-tempo function. It uses index 0 and the
            // AutoPanDelayTime target.
            if (currentKeywords.RackType == EffectsRackType.AUTO_PAN)
                new TempoTapFunction("TapTempoFunction.AutoPanDelayTime", currentKeywords.Regularity, currentKeywords.Regular, 0, msg_tempoModes, "AutoPanDelayTime", AssignerFunctionLocation.INTERNAL);
        }
    }
}
