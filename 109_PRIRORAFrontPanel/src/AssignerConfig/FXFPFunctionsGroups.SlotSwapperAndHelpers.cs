/*
 * Wires front-panel function groups for effects rack slots. One method creates a group swapper for
 * every per-rack-slot index, mapping each effect rack type to the name of the front-panel section
 * group to show for that slot. The other reacts to a rack object being inserted: it adds numbered
 * gain legends for auto-gain types and a latch-on-momentary switch for the two monitoring types.
 * Both create assigner objects without keeping references to them, so any registration happens
 * inside those constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class FXFPFunctionsGroups : DetailsFPFunctionsGroupBuilder
    {
        /// <summary>
        /// Builds one swapper per rack slot, each tied to the "BayFPFunctions.FX" function set, the
        /// "FXSection" section and the blank bay section group's id, with a lookup from effect type
        /// to section group name.
        /// </summary>
        private void BuildFunctionPanelSlotContentGroupSwapper()
        {
            // AllRegulars with PerRackSlot supplies the slot indexes, so the number of swappers
            // follows however many per-rack-slot regulars that helper yields.
            foreach (int curRackSlot in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerRackSlot))
            {
                // The swapper is not stored here. The map gets a fresh instance for each slot, and
                // the collection initializer calls Add, so a repeated EffectsRackType key would
                // throw ArgumentException when this runs. NoType and Blank both point at
                // "FXBayFPSection.NoEffect", so an empty slot and a blank effect show the same
                // section. A few entries differ from their enum spelling, for example Reverb maps
                // to "FXBayFPSection.LeVerb" and TransientShaper to "FXBayFPSection.TShaper". Any
                // new group name must match those strings exactly.
                new EffectSlotGroupSwapper("BayFPFunctions.FX", "FXSection", curRackSlot, BayBlankFPSectionFunctionGroup.Id,
                    new Dictionary<EffectsRackType, string>
                    {
                        {EffectsRackType.NoType, "FXBayFPSection.NoEffect"},
                        {EffectsRackType.Blank, "FXBayFPSection.NoEffect"},
                        {EffectsRackType.GraphicEQ, "FXBayFPSection.GraphicEQ"},
                        {EffectsRackType.MEQ8, "FXBayFPSection.MEQ8"},
                        {EffectsRackType.MEQ16, "FXBayFPSection.MEQ16" },
                        {EffectsRackType.MEQ24, "FXBayFPSection.MEQ24" },
                        {EffectsRackType.DrawEQ, "FXBayFPSection.DrawEQ"},
                        {EffectsRackType.ParametricEQ, "FXBayFPSection.ParametricEQ"},
                        {EffectsRackType.Parametric6EQ, "FXBayFPSection.Parametric6EQ"},
                        {EffectsRackType.Reverb, "FXBayFPSection.LeVerb"},
                        {EffectsRackType.SimpleDelay, "FXBayFPSection.SimpleDelay"},
                        {EffectsRackType.ShortSimpleDelay, "FXBayFPSection.ShortSimpleDelay"},
                        {EffectsRackType.Multi2TapDelay, "FXBayFPSection.Multi2TapDelay"},
                        {EffectsRackType.Multi4TapDelay, "FXBayFPSection.Multi4TapDelay"},
                        {EffectsRackType.MultiTapDelay, "FXBayFPSection.MultiTapDelay"},
                        {EffectsRackType.MultiBandComp, "FXBayFPSection.MultiBandComp"},
                        {EffectsRackType.BusComp, "FXBayFPSection.BusComp"},
                        {EffectsRackType.DeEsser, "FXBayFPSection.DeEsser"},
                        {EffectsRackType.DynamicEQ, "FXBayFPSection.DynamicEQ"},
                        {EffectsRackType.DynamicEQ1, "FXBayFPSection.DynamicEQ1"},
                        {EffectsRackType.DynamicEQ2, "FXBayFPSection.DynamicEQ2"},
                        {EffectsRackType.FuncGen, "FXBayFPSection.FuncGen"},
                        {EffectsRackType.ReverbHall, "FXBayFPSection.ReverbHall"},
                        {EffectsRackType.ReverbHallRecordingRoom, "FXBayFPSection.ReverbHallRecordingRoom"},
                        {EffectsRackType.ReverbHallStadium, "FXBayFPSection.ReverbHallStadium"},
                        {EffectsRackType.ReverbHallCathedral, "FXBayFPSection.ReverbHallCathedral"},
                        {EffectsRackType.ReverbHallTight, "FXBayFPSection.ReverbHallTight"},
                        {EffectsRackType.ReverbHallAmbient, "FXBayFPSection.ReverbHallAmbient"},
                        {EffectsRackType.AutoGain4, "FXBayFPSection.AutoGain4"},
                        {EffectsRackType.AutoGain8, "FXBayFPSection.AutoGain8"},
                        {EffectsRackType.AutoGain12, "FXBayFPSection.AutoGain12"},
                        {EffectsRackType.AutoGain16, "FXBayFPSection.AutoGain16"},
                        {EffectsRackType.AutoGain24, "FXBayFPSection.AutoGain24"},
                        {EffectsRackType.ChorusVocal, "FXBayFPSection.ChorusVocal"},
                        {EffectsRackType.ChorusStereo, "FXBayFPSection.ChorusStereo"},
                        {EffectsRackType.ChorusGuitar, "FXBayFPSection.ChorusGuitar"},
                        {EffectsRackType.ChorusBandSplit, "FXBayFPSection.ChorusBandSplit"},
                        {EffectsRackType.PhaserClassic, "FXBayFPSection.PhaserClassic"},
                        {EffectsRackType.FlangerClassic, "FXBayFPSection.FlangerClassic"},
                        {EffectsRackType.FlangerEnvelope, "FXBayFPSection.FlangerEnvelope"},
                        {EffectsRackType.FlangerBandsplit, "FXBayFPSection.FlangerBandSplit"},
                        {EffectsRackType.FlangerPanning, "FXBayFPSection.FlangerPanning"},
                        {EffectsRackType.TransientShaper, "FXBayFPSection.TShaper"},
                        {EffectsRackType.FFTAnalyser, "FXBayFPSection.FftAnalyser"},
                        {EffectsRackType.ReverbGated, "FXBayFPSection.ReverbGated"},
                        {EffectsRackType.ReverbPlate, "FXBayFPSection.ReverbPlate"},
                        {EffectsRackType.FENLEDEXMeter, "FXBayFPSection.FenledexMeter"},
                        {EffectsRackType.RackGate, "FXBayFPSection.RackGate"},
                        {EffectsRackType.ReverbDegen, "FXBayFPSection.ReverbDegen"},
                        {EffectsRackType.LissajousPhaseScope, "FXBayFPSection.LissajousPhaseScope"},
                        {EffectsRackType.JellyfishPhaseScope, "FXBayFPSection.JellyfishPhaseScope"},
                        {EffectsRackType.AmpCab, "FXBayFPSection.AmpCab"},
                        {EffectsRackType.BassAmp, "FXBayFPSection.BassAmp"},
                        {EffectsRackType.TapeEcho, "FXBayFPSection.TapeEcho"},
                        {EffectsRackType.PingPongDelay, "FXBayFPSection.PingPongDelay"},
                        {EffectsRackType.PitchShifter, "FXBayFPSection.PitchShifter"},
                        {EffectsRackType.VHD, "FXBayFPSection.Vhd"},
                        {EffectsRackType.Enhancer, "FXBayFPSection.Enhancer"},
                        {EffectsRackType.DeNoiser, "FXBayFPSection.DeNoiser"},
                        {EffectsRackType.ListenMicComp, "FXBayFPSection.ListenMicComp"},
                        {EffectsRackType.StereoMonitoring, "FXBayFPSection.StereoMonitoring"},
                        {EffectsRackType.MultiFormatMonitoring, "FXBayFPSection.MultiFormatMonitoring"},
                        {EffectsRackType.AutoBpm, "FXBayFPSection.AutoBPM"},
                        {EffectsRackType.SubSynth, "FXBayFPSection.SubSynth"},
                        {EffectsRackType.AutoPan, "FXBayFPSection.AutoPan" },
                        {EffectsRackType.TransferFunctionAnalyser, "FXBayFPSection.TfAnalyser"},
                        {EffectsRackType.SignalDetector, "FXBayFPSection.SignalDetector"},
                        {EffectsRackType.Blitzer, "FXBayFPSection.Blitzer"},
                        {EffectsRackType.PrimarySourceExpander, "FXBayFPSection.PSE" }
                    });
            }
        }

        /// <summary>
        /// Has the (sender, event args) shape of an event handler for InsertRackObjectBuilder and
        /// reads only the rack type, regularity and regular from the event args. Its three checks
        /// are independent ifs, so a rack type gets every helper whose condition it meets.
        /// </summary>
        private void BuildHelperFunctionsWhenRackObjectsUsed(object sender,
            InsertRackObjectBuilder.InsertRackObjectBuilderEventArgs eventArgs)
        {
            // Only rack types listed in FxGroups.AutoGainEffectsRackTypes get per-band gain
            // legends; every other type skips this block.
            if (FxGroups.AutoGainEffectsRackTypes.Contains(eventArgs.RackType))
            {
                // The size sets how many legend pages to create, and the type name is the prefix
                // for both the legend's name and its "PreGain" source name.
                int autoGainSize = FxGroups.GetAutoGainSize(eventArgs.RackType);
                string autoGainTypeName = FxGroups.GetAutoGainTypeName(eventArgs.RackType);

                // Pages are counted from 1 for the label but passed as page minus 1, so the index
                // is zero-based. For a size of 4 this creates indexes 0 to 3 labelled "{0} 1" to
                // "{0} 4". A size of 0 or less creates nothing.
                for (int autoGainPage = 1; autoGainPage <= autoGainSize; autoGainPage++)
                {
                    // The format string keeps "{0}" as a placeholder and appends the one-based
                    // page number, so every legend shares one name and differs only by index and
                    // label suffix.
                    new FormattedLegendFunction(autoGainTypeName + "GainLegendWithBand",
                        eventArgs.Regularity, eventArgs.Regular, autoGainPage - 1, autoGainTypeName +
                        "PreGain", AssignerFunctionLocation.FrontPanel, "{0} " + autoGainPage);
                }
            }

            // Stereo monitoring gets a latching "InvertLeft" switch at index 0, driven by the
            // matching "Momentary." source on the front panel.
            if (eventArgs.RackType == EffectsRackType.StereoMonitoring)
            {
                // latch on a momentary
                new LatchToMomentarySwitch("StereoMonitoringInvertLeft", eventArgs.Regularity, eventArgs.Regular, 0,
                    "Momentary.StereoMonitoringInvertLeft", AssignerFunctionLocation.FrontPanel, true, null);
            }

            // Same pattern as the stereo case, with multi-format monitoring names. Both calls pass
            // true and null for their last two arguments.
            if (eventArgs.RackType == EffectsRackType.MultiFormatMonitoring)
            {
                // latch on a momentary
                new LatchToMomentarySwitch("MultiFormatMonitoringInvertLeft", eventArgs.Regularity, eventArgs.Regular, 0,
                    "Momentary.MultiFormatMonitoringInvertLeft", AssignerFunctionLocation.FrontPanel, true, null);
            }
        }
    }
}
