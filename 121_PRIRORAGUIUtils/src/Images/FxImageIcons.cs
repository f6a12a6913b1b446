/*
 * Maps each effects-rack type to the relative path of its small icon image, the counterpart of the
 * banner table in FxImageBanners. The table is filled once by a static constructor and exposed
 * through a static property whose setter is private. Its keys match the banner table's effect
 * types, in a slightly different order, so a type with a banner also has an icon here. Icon file
 * names follow no single pattern, using suffixes such as -ico-dropdown, -icon, _Icon or _ico.
 * Types that share a banner also share an icon: the Automix family, the binaural renderers, the
 * phase scopes and the matrix mixers.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils.Images
{
    /// <summary>
    /// The class is static and has no per-instance data. The single dictionary it exposes is the
    /// whole of its state and is shared by all readers in the process.
    /// </summary>
    public static class FxImageIcons
    {
        /// <summary>
        /// Backing field for UriDictionary. It is assigned exactly once, by the static constructor,
        /// and holds the same dictionary object for the rest of the process.
        /// </summary>
        private static Dictionary<EffectsRackType, string> localUriDictionary;

        /// <summary>
        /// Runs once, triggered by the first access to the class, with the runtime holding other
        /// threads back until it completes. If it throws, the class stays unusable and each later
        /// access raises TypeInitializationException.
        /// </summary>
        static FxImageIcons()
        {
            // Built with a collection initializer, which calls Add per entry. A duplicated effect
            // type therefore throws ArgumentException while the class is being initialised, rather
            // than one path quietly winning. Unknown and None map to empty strings, so looking
            // them up does not throw. Paths may contain spaces, as "Tools\MatrixMixer\1 Icon.png"
            // shows, so code that turns these into URIs has to allow for that. Entry order carries
            // no meaning; MultiTap6 listed before MultiTap2 changes nothing.
            UriDictionary = new Dictionary<EffectsRackType, string>
            {
                { EffectsRackType.Unknown, "" },
                { EffectsRackType.None, "" },
                { EffectsRackType.AllpassFilter, "Other\\AllPass\\AllpassFilter_Icon.png" },
                { EffectsRackType.AmpCab, "Other\\AmpCab\\AmpCab-ico-dropdown.png" },
                { EffectsRackType.AmbisonicsTranscoder, "Tools\\AmbisonicsTranscoder\\AmbiTrans_Icon.png" },
                { EffectsRackType.AutoBpm, "Tools\\AutoBPM\\AutoBPM_ico.png" },
                { EffectsRackType.AutomixBasic, "Automix\\Automix-icon.png" },
                { EffectsRackType.AutomixGate, "Automix\\Automix-icon.png" },
                { EffectsRackType.AutomixTrigger, "Automix\\Automix-icon.png" },
                { EffectsRackType.AutomixSignalDetector, "Automix\\Automix-icon.png" },
                { EffectsRackType.AutomixAdvanced, "Automix\\Automix-icon.png" },
                { EffectsRackType.AutoPanner, "Other\\AutoPan\\autopanner_ico.png" },
                { EffectsRackType.BassAmp, "Other\\BassAmp\\BassAmp-ico-dropdown.png" },
                { EffectsRackType.BbcPpm, "Tools\\BbcPpm\\ico_ppm.png" },
                { EffectsRackType.BinauralRenderer, "Tools\\BinauralRenderer\\Bin3DEnc_icon.png" },
                { EffectsRackType.BinauralRendererHeadphone, "Tools\\BinauralRenderer\\Bin3DEnc_icon.png" },
                { EffectsRackType.BinauralRendererHeadphoneLowCut, "Tools\\BinauralRenderer\\Bin3DEnc_icon.png" },
                { EffectsRackType.BlitsGenerator, "Tools\\BlitsGenerator\\BlitsGenerator_Icon.png" },
                { EffectsRackType.Blitzer, "Dynamics\\Blitzer\\Icon_Blitzer_circ_ON.png" },
                { EffectsRackType.BusCompressor, "Dynamics\\BusCompressor\\icon_BusComp_2020.png" },
                { EffectsRackType.ChorusBandSplit, "Modulation\\Chorus\\BandSplit\\BSCho-ico-dropdown.png" },
                { EffectsRackType.Chorus, "Modulation\\Chorus\\Guitar\\GtCho-ico-dropdown.png" },
                { EffectsRackType.ChorusStereo, "Modulation\\Chorus\\Stereo\\STCHo-ico-dropdown.png" },
                { EffectsRackType.ChorusVocal, "Modulation\\Chorus\\Vocal\\VocCho-ico-dropdown.png" },
                { EffectsRackType.DeEsser, "Dynamics\\DeEsser\\De-Ess-icon.png" },
                { EffectsRackType.DeNoise, "Other\\DeNoiser\\De-Nois-icon.png" },
                { EffectsRackType.MixDown10, "Tools\\10DownMixer\\10DownMixer_Icon.png" },
                { EffectsRackType.MixDown20, "Tools\\20DownMixer\\20DownMixer_Icon.png" },
                { EffectsRackType.ContourEQ, "EQ\\Contour\\Cont-EQ-icon.png" },
                { EffectsRackType.DynamicsEqOn1, "Dynamics\\DynamicEQ\\icon_DynEQ_4.png" },
                { EffectsRackType.DynamicsEqOn4, "Dynamics\\DynamicEQ\\icon_DynEQ_1.png" },
                { EffectsRackType.DynamicsEqOn3, "Dynamics\\DynamicEQ\\icon_DynEQ_2.png" },
                { EffectsRackType.Enhancer, "Other\\Enhancer\\Enhnc-ico-dropdown.png" },
                { EffectsRackType.FftAnalyser, "Tools\\FftAnalyser\\spectra-lyser-icon.png" },
                { EffectsRackType.FlangerBandSplit, "Modulation\\Flanger\\BandSplit\\BSFla-ico-dropdown.png" },
                { EffectsRackType.Flanger, "Modulation\\Flanger\\Classic\\ClaFla-ico-dropdown.png" },
                { EffectsRackType.FlangerEnvelope, "Modulation\\Flanger\\Envelope\\EnvFla-ico-dropdown.png" },
                { EffectsRackType.FlangerPan, "Modulation\\Flanger\\Panning\\PanFla-ico-dropdown.png" },
                { EffectsRackType.FuncGen, "Tools\\FuncGen\\FncGen-ico-dropdown.png" },
                { EffectsRackType.FunctionGenerator, "Tools\\FuncGen\\FunctionGenerator2016_Icon.png" },
                { EffectsRackType.GFlex, "EQ\\GFlex\\GFlex-32-icon.png" },
                { EffectsRackType.PhaseScopeStereo, "Tools\\PhaseScope\\Phs-Scp-ico-dropdown.png" },
                { EffectsRackType.PhaseScopeFivePointOne, "Tools\\PhaseScope\\Phs-Scp-ico-dropdown.png" },
                { EffectsRackType.LMC, "Dynamics\\LMC\\LMC-ico-dropdown.png" },
                { EffectsRackType.DelayLarge, "Delay\\BasicDelay\\BDel-L-icon.png" },
                { EffectsRackType.LoudnessMeter, "Tools\\LoudnessMeter\\LoudnessMeter_Icon.png" },
                { EffectsRackType.LTandRTtoDolbySurroundDecoder, "Tools\\LtRtDecoder\\icon_lt_rt_decoder.png" },
                { EffectsRackType.LTandRTtoStereoDownMixer, "Tools\\LtRtDownMixer\\shortpipe_scaled.png" },
                { EffectsRackType.MatrixMixer, "Tools\\MatrixMixer\\1 Icon.png" },
                { EffectsRackType.MatrixMixerLite, "Tools\\MatrixMixer\\1 Icon.png" },
                { EffectsRackType.GFlex8, "EQ\\GFlex\\GFlex-8-icon.png" },
                { EffectsRackType.GFlex16, "EQ\\GFlex\\GFlex-16-icon.png" },
                { EffectsRackType.GFlex24, "EQ\\GFlex\\GFlex-24-icon.png" },
                { EffectsRackType.MultiTap6, "Delay\\MultiTapDelay\\MTDel-6-icon.png" },
                { EffectsRackType.MultiTap2, "Delay\\MultiTapDelay\\MTDel-2-icon.png" },
                { EffectsRackType.MultiTap4, "Delay\\MultiTapDelay\\MTDel-4-icon.png" },
                { EffectsRackType.MultiBandCompressor, "Dynamics\\MultiBandCompressor\\MBComp-ico-dropdown.png" },
                { EffectsRackType.MultiChMonitoring, "Tools\\Monitoring\\MultiCH_Mon_icon.png" },
                { EffectsRackType.ParamEq6, "EQ\\Parametric\\P-EQ-6-icon.png" },
                { EffectsRackType.ParamEq10, "EQ\\Parametric\\P-EQ-10-icon.png" },
                { EffectsRackType.Phaser, "Modulation\\Phaser\\Classic\\ClaPha-ico-dropdown.png" },
                { EffectsRackType.Pingpong, "Delay\\PingPong\\PPDel_ico.png" },
                { EffectsRackType.PitchShifter, "Other\\PitchShifter\\PiShft-ico-dropdown.png" },
                { EffectsRackType.PseSorcerer, "Dynamics\\PSE\\Sorcerer_Icon_Preview.png" },
                { EffectsRackType.Gate, "Dynamics\\Gate\\Gate-ico-dropdown.png" },
                { EffectsRackType.LeVerb, "Reverb\\LeVerb\\LeVerb-icon.png" },
                { EffectsRackType.Degenerative, "Reverb\\Degenerative\\DgenVrb-ico-dropdown.png" },
                { EffectsRackType.Gated, "Reverb\\Gated\\GatVrb-ico-dropdown.png" },
                { EffectsRackType.EarlyReflections, "Reverb\\ReverbHall\\ERVrb-ico-dropdown.png" },
                { EffectsRackType.Ambient, "Reverb\\ReverbHall\\ErVrb-Ambient-icon.png" },
                { EffectsRackType.Cathedral, "Reverb\\ReverbHall\\ErVrb-Cathedral-icon.png" },
                { EffectsRackType.RecRoom, "Reverb\\ReverbHall\\ErVrb-RecRoom-icon.png" },
                { EffectsRackType.Stadium, "Reverb\\ReverbHall\\ErVrb-Stadium-icon.png" },
                { EffectsRackType.Tight, "Reverb\\ReverbHall\\ErVrb-Tight-icon.png" },
                { EffectsRackType.Plate, "Reverb\\Plate\\PltVrb-icon.png" },
                { EffectsRackType.DelaySmall, "Delay\\BasicDelay\\BDel-S-icon.png" },
                { EffectsRackType.EchoSmall, "Delay\\EchoDelay\\EchDel-S-icon.png" },
                { EffectsRackType.SignalDetector, "Tools\\SignalDetector\\icon_AutoDetectSwitch.png" },
                { EffectsRackType.EchoLarge, "Delay\\EchoDelay\\EchDel-L-icon.png" },
                { EffectsRackType.FENLEDEXMeter, "Tools\\FENLEDEXMeter\\FENLEDEX-ico-dropdown.png" },
                { EffectsRackType.StereoIdentGenerator, "Tools\\StereoIdentGenerator\\StereoIdentGenerator_Icon.png" },
                { EffectsRackType.StereoMonitoring, "Tools\\Monitoring\\StereoMon_icon.png" },
                { EffectsRackType.SubmoniX, "Other\\SubmoniX\\SubmoniX-ico-dropdown.png" },
                { EffectsRackType.Summer, "Tools\\Summer\\Summer_Icon.png" },
                { EffectsRackType.TapeEcho, "Delay\\TapeEcho\\TapEch-icon-dropdown.png" },
                { EffectsRackType.TransientShaper, "Dynamics\\TransientShaper\\TrnsShap-ico-dropdown.png" },
                { EffectsRackType.TransferFunctionAnalyser, "Tools\\TransferFunctionAnalyser\\TransFuncAna_ico.png" },
                { EffectsRackType.TruePeakMeter, "Tools\\TruePeakMeter\\TruePeak-Rack-Icon.png" },
                { EffectsRackType.UpMix51, "Tools\\51UpMixer\\51UpMixer_Icon.png" },
                { EffectsRackType.Vhd, "Other\\VHD\\VHDsat-ico-dropdown.png" }
            };
        }

        /// <summary>
        /// Gives out the one shared dictionary, so edits made through it by any caller are visible
        /// to all others. For example, UriDictionary[EffectsRackType.Vhd] returns
        /// "Other\VHD\VHDsat-ico-dropdown.png", a path relative to whatever base the caller uses. A
        /// type with no entry makes the indexer throw KeyNotFoundException, whereas TryGetValue
        /// returns false.
        /// </summary>
        public static Dictionary<EffectsRackType, string> UriDictionary
        {
            // Plain read of the field. It needs no null check, because the static constructor
            // always completes before this getter can execute.
            get => localUriDictionary;
            // Private, so the table reference can only be set inside this class. Callers can still
            // change the entries of the dictionary they receive.
            private set => localUriDictionary = value;
        }
    }
}
