/*
 * Maps each effects-rack type to the relative path of its banner image. The table is built once in
 * a static constructor and exposed through a static property that only this class can assign.
 * Paths use backslash separators and sit in folders by effect family: Dynamics, Delay, Reverb,
 * Modulation, EQ, Tools, Other and Automix. Several rack types share one banner. All five Automix
 * types point at the same file, as do the three binaural renderer types, both phase scopes and
 * both matrix mixers. The indexer throws KeyNotFoundException for any type missing from the table,
 * so callers that may meet such a type should use TryGetValue.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils.Images
{
    /// <summary>
    /// The class holds no instance state. Everything hangs off the one static dictionary, so every
    /// caller in the process reads the same table of banner paths.
    /// </summary>
    public static class FxImageBanners
    {
        /// <summary>
        /// Backing store for UriDictionary. It is only null before the static constructor finishes,
        /// and the runtime runs that constructor before any code can read the property.
        /// </summary>
        private static Dictionary<EffectsRackType, string> nameUriDictionary;

        /// <summary>
        /// The runtime runs this once per application domain, on first use of the class, and makes
        /// other threads wait until it finishes, so no reader sees a half-built table. If it
        /// throws, every later access to FxImageBanners fails with a TypeInitializationException
        /// rather than returning paths.
        /// </summary>
        static FxImageBanners()
        {
            // The collection initializer calls Add for each pair, so listing an effect type twice
            // throws ArgumentException here instead of keeping one of the two paths. When adding a
            // new type, give it exactly one line. Unknown and None are present with empty strings,
            // so indexing them returns an empty string instead of throwing. Entry order has no
            // effect, because lookups go by key and no code here enumerates the table.
            UriDictionary = new Dictionary<EffectsRackType, string>
            {
                { EffectsRackType.Unknown, "" },
                { EffectsRackType.None, "" },
                { EffectsRackType.AllpassFilter, "Other\\AllPass\\AllpassFilter_Banner.png" },
                { EffectsRackType.AmpCab, "Other\\AmpCab\\AmpCab-Banner.png" },
                { EffectsRackType.AmbisonicsTranscoder, "Tools\\AmbisonicsTranscoder\\AmbiTrans_Banner.png" },
                { EffectsRackType.AutoBpm, "Tools\\AutoBPM\\AutoBPM_Banner.png" },
                { EffectsRackType.AutomixBasic, "Automix\\Automix-Banner.png" },
                { EffectsRackType.AutomixGate, "Automix\\Automix-Banner.png" },
                { EffectsRackType.AutomixTrigger, "Automix\\Automix-Banner.png" },
                { EffectsRackType.AutomixSignalDetector, "Automix\\Automix-Banner.png" },
                { EffectsRackType.AutomixAdvanced, "Automix\\Automix-Banner.png" },
                { EffectsRackType.AutoPanner, "Other\\AutoPan\\AutoPan_banner.png" },
                { EffectsRackType.BassAmp, "Other\\BassAmp\\BassAmp-Banner.png" },
                { EffectsRackType.BbcPpm, "Tools\\BbcPpm\\banner_ppm.png" },
                { EffectsRackType.BinauralRenderer, "Tools\\BinauralRenderer\\Bin3DEnc_banner.png" },
                { EffectsRackType.BinauralRendererHeadphone, "Tools\\BinauralRenderer\\Bin3DEnc_banner.png" },
                { EffectsRackType.BinauralRendererHeadphoneLowCut, "Tools\\BinauralRenderer\\Bin3DEnc_banner.png" },
                { EffectsRackType.BlitsGenerator, "Tools\\BlitsGenerator\\BlitsGenerator_Banner.png" },
                { EffectsRackType.Blitzer, "Dynamics\\Blitzer\\Banner_Blitzer_2_20.png" },
                { EffectsRackType.BusCompressor, "Dynamics\\BusCompressor\\BusComp_Banner.png" },
                { EffectsRackType.ChorusBandSplit, "Modulation\\Chorus\\BandSplit\\BSCho-bar.png" },
                { EffectsRackType.Chorus, "Modulation\\Chorus\\Guitar\\GtCho-bar.png" },
                { EffectsRackType.ChorusStereo, "Modulation\\Chorus\\Stereo\\STCho-bar.png" },
                { EffectsRackType.ChorusVocal, "Modulation\\Chorus\\Vocal\\VocCho-bar.png" },
                { EffectsRackType.DeEsser, "Dynamics\\DeEsser\\De-Ess-Banner.png" },
                { EffectsRackType.DeNoise, "Other\\DeNoiser\\De-Noise-Banner.png" },
                { EffectsRackType.MixDown10, "Tools\\10DownMixer\\10DownMixer_Banner.png" },
                { EffectsRackType.MixDown20, "Tools\\20DownMixer\\20DownMixer_Banner.png" },
                { EffectsRackType.ContourEQ, "EQ\\Contour\\Cont-EQ-Banner.png" },
                { EffectsRackType.DynamicsEqOn1, "Dynamics\\DynamicEQ\\banner_DynEQ_4@2x.png" },
                { EffectsRackType.DynamicsEqOn4, "Dynamics\\DynamicEQ\\banner_DynEQ_1@2x.png" },
                { EffectsRackType.DynamicsEqOn3, "Dynamics\\DynamicEQ\\banner_DynEQ_2@2x.png" },
                { EffectsRackType.Enhancer, "Other\\Enhancer\\Enhnc-bar.png" },
                { EffectsRackType.FftAnalyser, "Tools\\FftAnalyser\\spectra-lyser-banner.png" },
                { EffectsRackType.FlangerBandSplit, "Modulation\\Flanger\\BandSplit\\BSFla-bar.png" },
                { EffectsRackType.Flanger, "Modulation\\Flanger\\Classic\\ClaFla-bar.png" },
                { EffectsRackType.FlangerEnvelope, "Modulation\\Flanger\\Envelope\\EnvFla-bar.png" },
                { EffectsRackType.FlangerPan, "Modulation\\Flanger\\Panning\\PanFla-bar.png" },
                { EffectsRackType.FuncGen, "Tools\\FuncGen\\FncGen-bar.png" },
                { EffectsRackType.FunctionGenerator, "Tools\\FuncGen\\FunctionGenerator2016_Banner.png" },
                { EffectsRackType.GFlex, "EQ\\GFlex\\GFlex-32-Banner.png" },
                { EffectsRackType.PhaseScopeStereo, "Tools\\PhaseScope\\Phs-Scp-Bar.png" },
                { EffectsRackType.PhaseScopeFivePointOne, "Tools\\PhaseScope\\Phs-Scp-Bar.png" },
                { EffectsRackType.LMC, "Dynamics\\LMC\\LMC-bar.png" },
                { EffectsRackType.DelayLarge, "Delay\\BasicDelay\\BDel-L-Banner.png" },
                { EffectsRackType.LoudnessMeter, "Tools\\LoudnessMeter\\LoudnessMeter_Banner.png" },
                { EffectsRackType.LTandRTtoDolbySurroundDecoder, "Tools\\LtRtDecoder\\banner_lt_rt_decoder.png" },
                { EffectsRackType.LTandRTtoStereoDownMixer, "Tools\\LtRtDownMixer\\banner_rt_lt_downmix.png" },
                { EffectsRackType.MatrixMixer, "Tools\\MatrixMixer\\banner_MatrixMixer.png" },
                { EffectsRackType.MatrixMixerLite, "Tools\\MatrixMixer\\banner_MatrixMixer.png" },
                { EffectsRackType.GFlex8, "EQ\\GFlex\\GFlex-8-Banner.png" },
                { EffectsRackType.GFlex16, "EQ\\GFlex\\GFlex-16-Banner.png" },
                { EffectsRackType.GFlex24, "EQ\\GFlex\\GFlex-24-Banner.png" },
                { EffectsRackType.MultiTap2, "Delay\\MultiTapDelay\\MTDel-2-Banner.png" },
                { EffectsRackType.MultiTap4, "Delay\\MultiTapDelay\\MTDel-4-Banner.png" },
                { EffectsRackType.MultiBandCompressor, "Dynamics\\MultiBandCompressor\\MBComp-bar.png" },
                { EffectsRackType.MultiChMonitoring, "Tools\\Monitoring\\MultiCH_Mon_Banner.png" },
                { EffectsRackType.MultiTap6, "Delay\\MultiTapDelay\\MTDel-6-Banner.png" },
                { EffectsRackType.ParamEq6, "EQ\\Parametric\\P-EQ-6-Banner.png" },
                { EffectsRackType.ParamEq10, "EQ\\Parametric\\P-EQ-10-Banner.png" },
                { EffectsRackType.Phaser, "Modulation\\Phaser\\Classic\\ClaPha-bar.png" },
                { EffectsRackType.Pingpong, "Delay\\PingPong\\PPDel-Banner.png" },
                { EffectsRackType.PitchShifter, "Other\\PitchShifter\\PiShft-bar.png" },
                { EffectsRackType.PseSorcerer, "Dynamics\\PSE\\Sorcerer Banner Main_Preview.png" },
                { EffectsRackType.Gate, "Dynamics\\Gate\\Gate-bar.png" },
                { EffectsRackType.LeVerb, "Reverb\\LeVerb\\LeVerb-Banner.png" },
                { EffectsRackType.Degenerative, "Reverb\\Degenerative\\DgenVrb-bar.png" },
                { EffectsRackType.Gated, "Reverb\\Gated\\GatVrb-bar.png" },
                { EffectsRackType.EarlyReflections, "Reverb\\ReverbHall\\ERVrb-bar.png" },
                { EffectsRackType.Ambient, "Reverb\\ReverbHall\\ErVrb-Ambient-Banner.png" },
                { EffectsRackType.Cathedral, "Reverb\\ReverbHall\\ErVrb-Cathedral-Banner.png" },
                { EffectsRackType.RecRoom, "Reverb\\ReverbHall\\ErVrb-RecRoom-Banner.png" },
                { EffectsRackType.Stadium, "Reverb\\ReverbHall\\ErVrb-Stadium-Banner.png" },
                { EffectsRackType.Tight, "Reverb\\ReverbHall\\ErVrb-Tight-Banner.png" },
                { EffectsRackType.Plate, "Reverb\\Plate\\PltVrb-Banner.png" },
                { EffectsRackType.DelaySmall, "Delay\\BasicDelay\\BDel-S-Banner.png" },
                { EffectsRackType.EchoSmall, "Delay\\EchoDelay\\EchDel-S-Banner.png" },
                { EffectsRackType.SignalDetector, "Tools\\SignalDetector\\banner_AutoDetectSwitch.png" },
                { EffectsRackType.EchoLarge, "Delay\\EchoDelay\\EchDel-L-Banner.png" },
                { EffectsRackType.FENLEDEXMeter, "Tools\\FENLEDEXMeter\\FENLEDEX-bar.png" },
                { EffectsRackType.StereoIdentGenerator, "Tools\\StereoIdentGenerator\\StereoIdentGenerator_Banner.png" },
                { EffectsRackType.StereoMonitoring, "Tools\\Monitoring\\StereoMon_Banner.png" },
                { EffectsRackType.SubmoniX, "Other\\SubmoniX\\SubmoniX-bar.png" },
                { EffectsRackType.Summer, "Tools\\Summer\\Summer_Banner.png" },
                { EffectsRackType.TapeEcho, "Delay\\TapeEcho\\TapEch_banner.png" },
                { EffectsRackType.TransferFunctionAnalyser, "Tools\\TransferFunctionAnalyser\\TransFuncAna_banner.png" },
                { EffectsRackType.TransientShaper, "Dynamics\\TransientShaper\\TrnsShap-bar.png" },
                { EffectsRackType.TruePeakMeter, "Tools\\TruePeakMeter\\TruePeak-Banner.png" },
                { EffectsRackType.UpMix51, "Tools\\51UpMixer\\51UpMixer_Banner.png" },
                { EffectsRackType.Vhd, "Other\\VHD\\VHDsat-bar.png" }
            };
        }

        /// <summary>
        /// Returns the shared dictionary itself, not a copy. An Add, Remove or overwrite by any
        /// caller therefore changes the banner paths that every later reader sees. For example,
        /// UriDictionary[EffectsRackType.Gate] yields "Dynamics\Gate\Gate-bar.png". The table holds
        /// no base directory, so resolving that relative path is up to the caller. Some paths
        /// contain spaces, as the PseSorcerer entry shows.
        /// </summary>
        public static Dictionary<EffectsRackType, string> UriDictionary
        {
            // Hands out the field as is. There is no lazy creation here, because the static
            // constructor has already filled the field before this getter can run.
            get => nameUriDictionary;
            // Private, so only the static constructor assigns the table. Outside code can read and
            // edit the dictionary's contents but cannot swap in a different dictionary object.
            private set => nameUriDictionary = value;
        }
    }
}
