/*
 * Static lookup tables from EffectsRackType to the relative path of an image file. There is one
 * banner table and four meter tables for the normal layout, and the same set for the small-screen
 * layout. Each Dictionary is built once by a static field initializer and returned directly by a
 * public getter whose setter is private, so every caller shares one instance. The indexer throws
 * KeyNotFoundException for a type that is not listed, while TryGetValue returns false instead.
 * NoType and VirtualRackExpansion map to an empty string in all ten tables.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils.Images
{
    /// <summary>
    /// Banner image for each effect type in the normal layout. The paths here use forward slashes,
    /// while the other three classes use backslashes.
    /// </summary>
    public static class FxImageBanners
    {
        /// <summary>
        /// A collection initializer calls Add for each entry, so a repeated key would throw
        /// ArgumentException on first use of the class, surfacing as TypeInitializationException;
        /// each type may therefore appear only once. Several types share one file: the three
        /// Automix types all map to Automix/banner.png, BusComp and BusCompSidechain share
        /// Dynamics/BusCompressor/banner.png, and both phase scopes, the three binaural types and
        /// both matrix mixers each share a path. The two empty-string entries let NoType and
        /// VirtualRackExpansion be looked up without an exception, but the path they return names
        /// no file.
        /// </summary>
        private static Dictionary<EffectsRackType, string> _uriDictionary = new Dictionary<EffectsRackType, string>()
        {
            {EffectsRackType.NoType,""},
            {EffectsRackType.VirtualRackExpansion,""},
            {EffectsRackType.AmbisonicsTranscoder,"Tools/AmbisonicsTranscoder/systems/gui/flashGUI/Assets/images/AmbiTrans_57_Banner.png"},
            {EffectsRackType.AmpCab,"Other/AmpCab/2_1_1/gui/img/57-AmpCab-visual.png"},
            {EffectsRackType.AutoBpm,"Tools/AutoBPM/2_1_3/swf/AutoBPM_57.png"},
            {EffectsRackType.Automix,"Automix/banner.png"},
            {EffectsRackType.AutomixExpander,"Automix/banner.png"},
            {EffectsRackType.MixWeightsControl,"Automix/banner.png"},
            {EffectsRackType.AutoPan,"Other/AutoPan/gui/banner/AutoPan_5_7_banner.png"},
            {EffectsRackType.BassAmp,"Other/BassAmp/2_2_1/gui/img/57-BassAmp-visual.png"},
            {EffectsRackType.Blitzer,"Dynamics/Blitzer/2_1_32/systems/gui/img/Banner_Blitzer_SS_2_20.png"},
            {EffectsRackType.BusComp,"Dynamics/BusCompressor/banner.png"},
            {EffectsRackType.BusCompDecode,"Dynamics/BusCompressor/Banner_BusCompDecoder_SS_57.png"},
            {EffectsRackType.BusCompSidechain,"Dynamics/BusCompressor/banner.png"},
            {EffectsRackType.Binaural3DEncoder,"Tools/BinauralRenderer/gui/sc57/img/Bin3DEnc_57_banner.png"},
            {EffectsRackType.Binaural3DDecoder,"Tools/BinauralRenderer/gui/sc57/img/Bin3DEnc_57_banner.png"},
            {EffectsRackType.BinauralRendererSmall,"Tools/BinauralRenderer/gui/sc57/img/Bin3DEnc_57_banner.png"},
            {EffectsRackType.ChorusBandSplit,"Modulation/Chorus/BandSplit/gui/img/BSCho-visual-57.png"},
            {EffectsRackType.ChorusGuitar,"Modulation/Chorus/Guitar/2_3_9/Formula/gui/img/GitCho-visual-57.png"},
            {EffectsRackType.ChorusStereo,"Modulation/Chorus/Stereo/gui/img/SteCho-visual-57.png"},
            {EffectsRackType.ChorusVocal,"Modulation/Chorus/Vocal/gui/img/VocCho-visual-57.png"},
            {EffectsRackType.DeEsser,"Dynamics/DeEsser/gui/img/DeEsser-57.png"},
            {EffectsRackType.DeNoiser,"Other/DeNoiser/2_1_1/gui/img/DeNoiser-57.png"},
            {EffectsRackType.DualChannelContour,"EQ/Contour/gui/img/ContEQ-57.png"},
            {EffectsRackType.DynamicEQ,"Dynamics/DynamicEQ/gui/img/SS57_banner_DynEQ_4@2x.png"},
            {EffectsRackType.DynamicEQ1,"Dynamics/DynamicEQ/gui/img/SS57_banner_DynEQ_1@2x.png"},
            {EffectsRackType.DynamicEQ2,"Dynamics/DynamicEQ/gui/img/SS57_banner_DynEQ_2@2x.png"},
            {EffectsRackType.Enhancer,"Other/Enhancer/2_2_16/gui/img/Enhnc-visual-57.png"},
            {EffectsRackType.FFTAnalyser,"Tools/FftAnalyser/SpectraLyser_RackV2p0_Deliverables/VisualFilesSing_PNG@2x/spectra-lyser-icon.png"},
            {EffectsRackType.FlangerBandsplit,"Modulation/Flanger/BandSplit/gui/img/BSFla-visual-57.png"},
            {EffectsRackType.FlangerClassic,"Modulation/Flanger/Classic/gui/img/ClaFla-visual-57.png"},
            {EffectsRackType.FlangerEnvelope,"Modulation/Flanger/Envelope/gui/img/EnvFla-visual-57.png"},
            {EffectsRackType.FlangerPanning,"Modulation/Flanger/Panning/gui/img/PanFla-visual-57.png"},
            {EffectsRackType.FuncGen,"Tools/FuncGen/2_1_11/gui/img/FncGen-visual-57.png"},
            {EffectsRackType.GraphicEQ,"EQ/GFlex/gui/img/Gflex-32-57.png"},
            {EffectsRackType.JellyfishPhaseScope,"Tools/PhaseScope/gui/img/PhaseSc-57-vis.png"},
            {EffectsRackType.LissajousPhaseScope,"Tools/PhaseScope/gui/img/PhaseSc-57-vis.png"},
            {EffectsRackType.ListenMicComp,"Dynamics/LMC/gui/img/LMC-visual-57.png"},
            {EffectsRackType.LtRtDecoder,"Tools/LtRtDecoder/gui/imgs/5_7banner_lt_rt_decoder.png"},
            {EffectsRackType.LtRtDownMixer,"Tools/LtRtDownMixer/gui/imgs/rt_lt_downmix_SS_57_banner.png"},
            {EffectsRackType.MatrixMixerLarge,"Tools/MatrixMixer/gui/imgs/SSbanner_MatrixMixer@4x.png"},
            {EffectsRackType.MatrixMixerSmall,"Tools/MatrixMixer/gui/imgs/SSbanner_MatrixMixer@4x.png"},
            {EffectsRackType.MEQ8,"EQ/GFlex/gui/img/Gflex-8-57.png"},
            {EffectsRackType.MEQ16,"EQ/GFlex/gui/img/Gflex-16-57.png"},
            {EffectsRackType.MEQ24,"EQ/GFlex/gui/img/Gflex-24-57.png"},
            {EffectsRackType.Multi2TapDelay,"Delay/MultiTapDelay/MultiTapDelay/gui/img/MTDel-2-57.png"},
            {EffectsRackType.Multi4TapDelay,"Delay/MultiTapDelay/MultiTapDelay/gui/img/MTDel-4-57.png"},
            {EffectsRackType.MultiBandComp,"Dynamics/MultiBandCompressor/gui/img/MBCmp-visual-57.png"},
            {EffectsRackType.MultiFormatMonitoring,"Tools/Monitoring/MultiCh_Mon_57.png"},
            {EffectsRackType.MultiTapDelay,"Delay/MultiTapDelay/MultiTapDelay/gui/img/MTDel-6-57.png"},
            {EffectsRackType.Parametric6EQ,"EQ/Parametric/gui/img/P-EQ-6-57.png"},
            {EffectsRackType.ParametricEQ,"EQ/Parametric/gui/img/P-EQ-10-57.png"},
            {EffectsRackType.PhaserClassic,"Modulation/Phaser/Classic/gui/img/ClaPha-visual-57.png"},
            {EffectsRackType.PingPongDelay,"Delay/PingPong/gui/img/PPDel_57.png"},
            {EffectsRackType.PitchShifter,"Other/PitchShifter/gui/img/PiShft-visual-57.png"},
            {EffectsRackType.PrimarySourceExpander,"Dynamics/PSE/banners/57_PurePower_banner.png"},
            {EffectsRackType.RackGate,"Dynamics/Gate/gui/img/Gat-visual-57.png"},
            {EffectsRackType.Reverb,"Reverb/LeVerb/GUI/img/LeVerb-57.png"},
            {EffectsRackType.ReverbDegen,"Reverb/Degenerative/gui/img/DgenVrb-visual-57.png"},
            {EffectsRackType.ReverbGated,"Reverb/Gated/gui/img/GatVrb-visual-57.png"},
            {EffectsRackType.ReverbHall,"Reverb/ReverbHall/gui/img/ERVrb-visual-57.png"},
            {EffectsRackType.ReverbHallAmbient,"Reverb/ReverbHall/gui/img/ErVrb-Ambient-57.png"},
            {EffectsRackType.ReverbHallCathedral,"Reverb/ReverbHall/gui/img/ErVrb-Cathedral-57.png"},
            {EffectsRackType.ReverbHallRecordingRoom,"Reverb/ReverbHall/gui/img/ErVrb-RecRoom-57.png"},
            {EffectsRackType.ReverbHallStadium,"Reverb/ReverbHall/gui/img/ErVrb-Stadium-57.png"},
            {EffectsRackType.ReverbHallTight,"Reverb/ReverbHall/gui/img/ErVrb-Tight-57.png"},
            {EffectsRackType.ReverbPlate, "Reverb/Plate/Swf/PltVrb-57.png"},
            {EffectsRackType.ShortSimpleDelay,"Delay/EchoDelay/gui/img/EchDel-S-57.png"},
            {EffectsRackType.SignalDetector, "Tools/SignalDetector/gui/Assets/images/banner57_AutoDetectSwitch.png"},
            {EffectsRackType.SimpleDelay,"Delay/EchoDelay/gui/img/EchDel-L-57.png"},
            {EffectsRackType.FENLEDEXMeter,"Tools/FENLEDEXMeter/FenledexMet_Gui_Deliverables/1_0_6/systems/visual/SPLmet-visual-57.png"},
            {EffectsRackType.StereoMonitoring,"Tools/Monitoring/StereoMon_57.png"},
            {EffectsRackType.SubmoniXReceiver,"Other/SubmoniX/SubmoniX-visual-57.png"},
            {EffectsRackType.TapeEcho,"Delay/TapeEcho/TapEch-5_7.png"},
            {EffectsRackType.TransientShaper,"Dynamics/TransientShaper/gui/img/TrnsShap-visual-57.png"},
            {EffectsRackType.VHD,"Other/VHD/gui/img/VHDsat-visual-57.png"}
        };

        /// <summary>
        /// Returns the shared dictionary itself, not a copy, so adding, removing or replacing
        /// entries through it changes what every later lookup sees.
        /// </summary>
        public static Dictionary<EffectsRackType, string> UriDictionary
        {
            get
            {
                return _uriDictionary;
            }

            // Only code inside this class can replace the whole table; outside callers can still
            // change its contents through the getter.
            private set
            {
                _uriDictionary = value;
            }
        }
    }

    /// <summary>
    /// Meter images for the normal layout, held in four tables split by state (On or Off) and by
    /// layer (Background or Foreground). BusCompDecode is the only type with a real image: its On
    /// tables point at Meter1 files and its Off tables at Meter0 files, with BG and FG for the two
    /// layers. All four tables hold the same three keys, so a type found in one is found in the
    /// others.
    /// </summary>
    public static class FxImageMeters
    {
        /// <summary>
        /// Only three keys are listed here. Any other type, including BusComp and BusCompSidechain,
        /// is missing and makes the indexer throw.
        /// </summary>
        private static Dictionary<EffectsRackType, string> _uriMeterOnBackgroundDictionary = new Dictionary<EffectsRackType, string>()
        {
            {EffectsRackType.NoType,""},
            {EffectsRackType.VirtualRackExpansion,""},
            {EffectsRackType.BusCompDecode,"Dynamics\\BusCompressor\\BusComp_Meter1_BG.png"}
        };

        /// <summary>
        /// Foreground layer for the On state, with the same keys as the On background table and the
        /// FG file for BusCompDecode.
        /// </summary>
        private static Dictionary<EffectsRackType, string> _uriMeterOnForegroundDictionary = new Dictionary<EffectsRackType, string>()
        {
            {EffectsRackType.NoType,""},
            {EffectsRackType.VirtualRackExpansion, ""},
            {EffectsRackType.BusCompDecode,"Dynamics\\BusCompressor\\BusComp_Meter1_FG.png"}

        };

        /// <summary>
        /// Background layer for the Off state, where BusCompDecode uses the Meter0 file.
        /// </summary>
        private static Dictionary<EffectsRackType, string> _uriMeterOffBackgroundDictionary = new Dictionary<EffectsRackType, string>()
        {
            {EffectsRackType.NoType,""},
            {EffectsRackType.VirtualRackExpansion,""},
            {EffectsRackType.BusCompDecode,"Dynamics\\BusCompressor\\BusComp_Meter0_BG.png"}
        };

        /// <summary>
        /// Foreground layer for the Off state, with the same three keys as the other meter tables.
        /// </summary>
        private static Dictionary<EffectsRackType, string> _uriMeterOffForegroundDictionary = new Dictionary<EffectsRackType, string>()
        {
            {EffectsRackType.NoType,""},
            {EffectsRackType.VirtualRackExpansion, ""},
            {EffectsRackType.BusCompDecode,"Dynamics\\BusCompressor\\BusComp_Meter0_FG.png"}
        };

        /// <summary>
        /// The four getters work like FxImageBanners.UriDictionary: each returns the shared
        /// dictionary rather than a copy.
        /// </summary>
        public static Dictionary<EffectsRackType, string> UriMeterOnBackgroundDictionary
        {
            get
            {
                return _uriMeterOnBackgroundDictionary;
            }

            private set
            {
                _uriMeterOnBackgroundDictionary = value;
            }
        }

        public static Dictionary<EffectsRackType, string> UriMeterOnForegroundDictionary
        {
            get
            {
                return _uriMeterOnForegroundDictionary;
            }

            private set
            {
                _uriMeterOnForegroundDictionary = value;
            }
        }

        public static Dictionary<EffectsRackType, string> UriMeterOffBackgroundDictionary
        {
            get
            {
                return _uriMeterOffBackgroundDictionary;
            }

            private set
            {
                _uriMeterOffBackgroundDictionary = value;
            }
        }

        public static Dictionary<EffectsRackType, string> UriMeterOffForegroundDictionary
        {
            get
            {
                return _uriMeterOffForegroundDictionary;
            }

            private set
            {
                _uriMeterOffForegroundDictionary = value;
            }
        }
    }

    /// <summary>
    /// Small-screen banner table with shorter, backslash-separated paths that often keep the normal
    /// banner's file name in a flatter folder. For example, AmpCab maps to
    /// Other\AmpCab\57-AmpCab-visual.png here but to
    /// Other/AmpCab/2_1_1/gui/img/57-AmpCab-visual.png in FxImageBanners.
    /// </summary>
    public static class FxSmallScreenImageBanners
    {
        /// <summary>
        /// Lists the same types as FxImageBanners except BusComp and BusCompSidechain, so a lookup
        /// that succeeds for the normal layout throws here for those two. Some files differ from
        /// the normal ones: the three Automix types use Automix-57.png, and PrimarySourceExpander
        /// has its own small-screen banner. Entry order does not matter for lookups, and the same
        /// single-occurrence rule for keys applies as in the normal table.
        /// </summary>
        private static Dictionary<EffectsRackType, string> _uriDictionary = new Dictionary<EffectsRackType, string>()
        {
            {EffectsRackType.NoType,""},
            {EffectsRackType.VirtualRackExpansion,""},

            {EffectsRackType.AmbisonicsTranscoder,"Tools\\AmbisonicsTranscoder\\AmbiTrans_57_Banner.png"},
            {EffectsRackType.AmpCab,"Other\\AmpCab\\57-AmpCab-visual.png"},
            {EffectsRackType.AutoBpm,"Tools\\AutoBPM\\AutoBPM_57.png"},
            {EffectsRackType.Automix,"Automix\\Automix-57.png"},
            {EffectsRackType.AutomixExpander,"Automix\\Automix-57.png" },
            {EffectsRackType.MixWeightsControl,"Automix\\Automix-57.png" },
            {EffectsRackType.AutoPan,"Other\\AutoPan\\AutoPan_5_7_banner.png"},
            {EffectsRackType.BassAmp,"Other\\BassAmp\\57-BassAmp-visual.png"},
            {EffectsRackType.Blitzer,"Dynamics\\Blitzer\\Banner_Blitzer_SS_2_20.png"},
            {EffectsRackType.BusCompDecode,"Dynamics\\BusCompressor\\SS57_BusComp_Banner.png"},
            {EffectsRackType.Binaural3DEncoder,"Tools\\BinauralRenderer\\Bin3DEnc_57_banner.png"},
            {EffectsRackType.Binaural3DDecoder,"Tools\\BinauralRenderer\\Bin3DEnc_57_banner.png"},
            {EffectsRackType.BinauralRendererSmall,"Tools\\BinauralRenderer\\Bin3DEnc_57_banner.png"},
            {EffectsRackType.ChorusBandSplit,"Modulation\\Chorus\\BandSplit\\BSCho-visual-57.png"},
            {EffectsRackType.ChorusGuitar,"Modulation\\Chorus\\Guitar\\GitCho-visual-57.png"},
            {EffectsRackType.ChorusStereo,"Modulation\\Chorus\\Stereo\\SteCho-visual-57.png"},
            {EffectsRackType.ChorusVocal,"Modulation\\Chorus\\Vocal\\VocCho-visual-57.png"},
            {EffectsRackType.DeEsser,"Dynamics\\DeEsser\\DeEsser-57.png"},
            {EffectsRackType.DeNoiser,"Other\\DeNoiser\\DeNoiser-57.png"},
            {EffectsRackType.DualChannelContour,"EQ\\Contour\\ContEQ-57.png"},
            {EffectsRackType.DynamicEQ,"Dynamics\\DynamicEQ\\SS57_banner_DynEQ_4@2x.png"},
            {EffectsRackType.DynamicEQ1,"Dynamics\\DynamicEQ\\SS57_banner_DynEQ_1@2x.png"},
            {EffectsRackType.DynamicEQ2,"Dynamics\\DynamicEQ\\SS57_banner_DynEQ_2@2x.png"},
            {EffectsRackType.Enhancer,"Other\\Enhancer\\Enhnc-visual-57.png"},
            {EffectsRackType.FFTAnalyser,"Tools\\FftAnalyser\\spectra-lyser-icon.png"},
            {EffectsRackType.FlangerBandsplit,"Modulation\\Flanger\\BandSplit\\BSFla-visual-57.png"},
            {EffectsRackType.FlangerClassic,"Modulation\\Flanger\\Classic\\ClaFla-visual-57.png"},
            {EffectsRackType.FlangerEnvelope,"Modulation\\Flanger\\Envelope\\EnvFla-visual-57.png"},
            {EffectsRackType.FlangerPanning,"Modulation\\Flanger\\Panning\\PanFla-visual-57.png"},
            {EffectsRackType.FuncGen,"Tools\\FuncGen\\FncGen-visual-57.png"},
            {EffectsRackType.GraphicEQ,"EQ\\GFlex\\Gflex-32-57.png"},
            {EffectsRackType.LissajousPhaseScope,"Tools\\PhaseScope\\PhaseSc-57-vis.png"},
            {EffectsRackType.JellyfishPhaseScope,"Tools\\PhaseScope\\PhaseSc-57-vis.png"},
            {EffectsRackType.ListenMicComp,"Dynamics\\LMC\\LMC-visual-57.png"},
            {EffectsRackType.LtRtDecoder, "Tools\\LtRtDecoder\\5_7banner_lt_rt_decoder.png" },
            {EffectsRackType.LtRtDownMixer, "Tools\\LtRtDownMixer\\rt_lt_downmix_SS_57_banner.png" },
            {EffectsRackType.MatrixMixerLarge,"Tools\\MatrixMixer\\SSbanner_MatrixMixer@4x.png"},
            {EffectsRackType.MatrixMixerSmall,"Tools\\MatrixMixer\\SSbanner_MatrixMixer@4x.png"},
            {EffectsRackType.MEQ8,"EQ\\GFlex\\Gflex-8-57.png"},
            {EffectsRackType.MEQ16,"EQ\\GFlex\\Gflex-16-57.png"},
            {EffectsRackType.MEQ24,"EQ\\GFlex\\Gflex-24-57.png"},
            {EffectsRackType.Multi2TapDelay,"Delay\\MultiTapDelay\\MTDel-2-57.png"},
            {EffectsRackType.Multi4TapDelay,"Delay\\MultiTapDelay\\MTDel-4-57.png"},
            {EffectsRackType.MultiBandComp,"Dynamics\\MultiBandCompressor\\MBCmp-visual-57.png"},
            {EffectsRackType.MultiFormatMonitoring,"Tools\\Monitoring\\MultiCh_Mon_57.png"},
            {EffectsRackType.MultiTapDelay,"Delay\\MultiTapDelay\\MTDel-6-57.png"},
            {EffectsRackType.Parametric6EQ,"EQ\\Parametric\\P-EQ-6-57.png"},
            {EffectsRackType.ParametricEQ,"EQ\\Parametric\\P-EQ-10-57.png"},
            {EffectsRackType.PhaserClassic,"Modulation\\Phaser\\Classic\\ClaPha-visual-57.png"},
            {EffectsRackType.PingPongDelay,"Delay\\PingPong\\PPDel_57.png"},
            {EffectsRackType.PitchShifter,"Other\\PitchShifter\\PiShft-visual-57.png"},
            {EffectsRackType.PrimarySourceExpander,"Dynamics\\PSE\\sourcerer_banner_small_screen_Preview.png"},
            {EffectsRackType.RackGate,"Dynamics\\Gate\\Gat-visual-57.png"},
            {EffectsRackType.Reverb,"Reverb\\LeVerb\\LeVerb-57.png"},
            {EffectsRackType.ReverbDegen,"Reverb\\Degenerative\\DgenVrb-visual-57.png"},
            {EffectsRackType.ReverbGated,"Reverb\\Gated\\GatVrb-visual-57.png"},
            {EffectsRackType.ReverbHall,"Reverb\\ReverbHall\\ERVrb-visual-57.png"},
            {EffectsRackType.ReverbHallAmbient,"Reverb\\ReverbHall\\ErVrb-Ambient-57.png"},
            {EffectsRackType.ReverbHallCathedral,"Reverb\\ReverbHall\\ErVrb-Cathedral-57.png"},
            {EffectsRackType.ReverbHallRecordingRoom,"Reverb\\ReverbHall\\ErVrb-RecRoom-57.png"},
            {EffectsRackType.ReverbHallStadium,"Reverb\\ReverbHall\\ErVrb-Stadium-57.png"},
            {EffectsRackType.ReverbHallTight,"Reverb\\ReverbHall\\ErVrb-Tight-57.png"},
            {EffectsRackType.ReverbPlate, "Reverb\\Plate\\PltVrb-57.png"},
            {EffectsRackType.ShortSimpleDelay,"Delay\\EchoDelay\\EchDel-S-57.png"},
            {EffectsRackType.SignalDetector, "Tools\\SignalDetector\\banner57_AutoDetectSwitch.png"},
            {EffectsRackType.SimpleDelay,"Delay\\EchoDelay\\EchDel-L-57.png"},
            {EffectsRackType.FENLEDEXMeter,"Tools\\FENLEDEXMeter\\SPLmet-visual-57.png"},
            {EffectsRackType.StereoMonitoring,"Tools\\Monitoring\\StereoMon_57.png"},
            {EffectsRackType.SubmoniXReceiver,"Other\\SubmoniX\\SubmoniX-visual-57.png"},
            {EffectsRackType.TapeEcho,"Delay\\TapeEcho\\TapEch-5_7.png"},
            {EffectsRackType.TransientShaper,"Dynamics\\TransientShaper\\TrnsShap-visual-57.png"},
            {EffectsRackType.VHD,"Other\\VHD\\VHDsat-visual-57.png"}
        };

        /// <summary>
        /// Returns the shared table with the same access rules as FxImageBanners.UriDictionary.
        /// </summary>
        public static Dictionary<EffectsRackType, string> UriDictionary
        {
            get
            {
                return _uriDictionary;
            }

            private set
            {
                _uriDictionary = value;
            }
        }
    }

    /// <summary>
    /// Small-screen versions of the four meter tables, keyed and split like FxImageMeters but
    /// pointing at SS57_-prefixed files. BusCompDecode is again the only type with images: Meter1
    /// for On and Meter0 for Off.
    /// </summary>
    public static class FxSmallScreenMeters
    {
        /// <summary>
        /// Background layer for the On state. A caller looks up a type here and in the On
        /// foreground table to get both layers.
        /// </summary>
        private static Dictionary<EffectsRackType, string> _uriSCMeterOnBackgroundDictionary = new Dictionary<EffectsRackType, string>()
        {
{EffectsRackType.NoType,""},
{EffectsRackType.VirtualRackExpansion,""},
{EffectsRackType.BusCompDecode,"Dynamics\\BusCompressor\\SS57_BusComp_Meter1_BG.png"}

        };

        /// <summary>
        /// Foreground layer for the On state, with the same three keys as the On background table.
        /// </summary>
        private static Dictionary<EffectsRackType, string> _uriSCMeterOnForegroundDictionary = new Dictionary<EffectsRackType, string>()
        {
{EffectsRackType.NoType,""},
{EffectsRackType.VirtualRackExpansion,""},
{EffectsRackType.BusCompDecode,"Dynamics\\BusCompressor\\SS57_BusComp_Meter1_FG.png"}

        };

        /// <summary>
        /// Background layer for the Off state, with BusCompDecode pointing at the Meter0 background
        /// file.
        /// </summary>
        private static Dictionary<EffectsRackType, string> _uriSCMeterOffBackgroundDictionary = new Dictionary<EffectsRackType, string>()
        {
{EffectsRackType.NoType,""},
{EffectsRackType.VirtualRackExpansion,""},
{EffectsRackType.BusCompDecode,"Dynamics\\BusCompressor\\SS57_BusComp_Meter0_BG.png"}

        };

        /// <summary>
        /// Foreground layer for the Off state; the keys match the other three small-screen meter
        /// tables.
        /// </summary>
        private static Dictionary<EffectsRackType, string> _uriSCMeterOffForegroundDictionary = new Dictionary<EffectsRackType, string>()
        {
{EffectsRackType.NoType,""},
{EffectsRackType.VirtualRackExpansion,""},
{EffectsRackType.BusCompDecode,"Dynamics\\BusCompressor\\SS57_BusComp_Meter0_FG.png"}



        };

        /// <summary>
        /// Like every other table getter here, it hands out the shared instance, so changes made
        /// through it are seen by all callers.
        /// </summary>
        public static Dictionary<EffectsRackType, string> UriSCMeterOnBackgroundDictionary
        {
            get
            {
                return _uriSCMeterOnBackgroundDictionary;
            }

            private set
            {
                _uriSCMeterOnBackgroundDictionary = value;
            }
        }

        public static Dictionary<EffectsRackType, string> UriSCMeterOnForegroundDictionary
        {
            get
            {
                return _uriSCMeterOnForegroundDictionary;
            }

            private set
            {
                _uriSCMeterOnForegroundDictionary = value;
            }
        }

        public static Dictionary<EffectsRackType, string> UriSCMeterOffBackgroundDictionary
        {
            get
            {
                return _uriSCMeterOffBackgroundDictionary;
            }

            private set
            {
                _uriSCMeterOffBackgroundDictionary = value;
            }
        }

        public static Dictionary<EffectsRackType, string> UriSCMeterOffForegroundDictionary
        {
            get
            {
                return _uriSCMeterOffForegroundDictionary;
            }

            private set
            {
                _uriSCMeterOffForegroundDictionary = value;
            }
        }
    }
}
