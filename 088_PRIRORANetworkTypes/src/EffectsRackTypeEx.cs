/*
 * Maps each effects rack type to the extension of the board file holding its firmware, through the
 * private static s_suffixByKey table, and derives control group names and prefixes from the enum
 * member name. GetFileExt and MakeReverseLookupDictionary both read that one table, so a type
 * added there gains its extension in both directions, while the control name helpers never touch
 * it. Both static fields are initialised before any of these methods first runs, so the table is
 * filled and the trace source is ready by the time a lookup misses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Extensions for the EffectsRackType enum class
    /// </summary>
    public static class EffectsRackTypeEx
    {
        #region Public

        /// <summary>
        /// Get the file extension for an effects rack type. This file extension corresponds
        /// to a file located on the board which contains the firmware for the named effect.
        /// All the effects that the board can currently house have a file extension that is
        /// defined in the dictionary s_suffixByKey below.
        /// </summary>
        public static string GetFileExt(this EffectsRackType fxRackType)
        {
            // Receives the extension when the lookup succeeds; on a miss TryGetValue leaves it
            // null and it is not used.
            string fileExt;
            // A hashed lookup keyed on the enum value. NoType is in the table with an empty
            // extension, so it returns here without a warning, while a value absent from the
            // table, including an integer cast to EffectsRackType that names no member, falls
            // through to the warning below.
            if (s_suffixByKey.TryGetValue(fxRackType, out fileExt))
            {
                // Returned exactly as stored with its leading dot, for example Reverb gives
                // ".leverb".
                return fileExt;
            }

            // Assume an empty file extentions string 
            // i.e. no firmware data file required.
            s_trace.TraceEvent(TraceEventType.Warning, 0,
                               "EffectsRackTypeEx.GetFileExt(): Warning, unknown EffectsRackType {0}",
                               fxRackType);

            // The same empty result as for NoType, so a caller cannot tell from the return value
            // alone whether the type was known, and only the Warning trace event marks the miss.
            // The trace call runs on every unknown lookup, so asking for the same unknown type
            // repeatedly logs it each time.
            return "";
        }

        /// <summary>
        /// Make the reverse lookup dictionary containing all EffectsRackTypes loaded from files.
        /// </summary>
        public static Dictionary<string, EffectsRackType> MakeReverseLookupDictionary()
        {
            // Builds the inverse, extension to type, from the same s_suffixByKey table, so it
            // stays in step with GetFileExt with no second list to maintain; what the false flag
            // selects is decided by DictionaryHelperFunctions.MakeReverseLookup.
            return DictionaryHelperFunctions.MakeReverseLookup(s_suffixByKey, false);
        }

        #region GetEffectsRackTypeControlNamePrefix
        public static string GetEffectsRackTypeControlNamePrefix(this EffectsRackType type)
        {
            // Reverb gives "FxReverb."; building on the group name helper keeps both names sharing
            // the same text before the dot.
            return GetEffectsRackTypeControlGroupName(type) + ".";
        }
        #endregion

        #region GetEffectsRackTypeControlGroupName
        /// <summary>
        /// Built from the enum member name rather than the extension table, so it works for every
        /// type, including any absent from s_suffixByKey, and renaming an enum member changes both
        /// the group name and the prefix derived from it.
        /// </summary>
        public static string GetEffectsRackTypeControlGroupName(this EffectsRackType type)
        {
            // Enum.ToString gives the member name, so ParametricEQ becomes "FxParametricEQ"; for a
            // value that names no member it gives the number instead, such as "Fx999".
            return "Fx" + type.ToString();
        }
        #endregion

        #endregion

        #region Private data
        /// <summary>
        /// The trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EffectsRackTypeEx");

        /// <summary>
        /// Dictionary mapping each effects rack type to its file extension. The file extension corresponds
        /// to a file located on the board which contains the firmware for the named effect. 
        /// All the effects that the board can currently house have a file extension that is
        /// defined here in this dictionary.
        /// </summary>
        private static readonly Dictionary<EffectsRackType, String> s_suffixByKey =
            new Dictionary<EffectsRackType, string>()
                {
                    { EffectsRackType.NoType,                       "" },
                    { EffectsRackType.GraphicEQ,                    ".grapheq" },
                    { EffectsRackType.Reverb,                       ".leverb" },
                    { EffectsRackType.DeEsser,                      ".desser" },
                    { EffectsRackType.ParametricEQ,                 ".parameq" },
                    { EffectsRackType.Parametric6EQ,                ".param6eq" },
                    { EffectsRackType.BusComp,                      ".buscomp" },
                    { EffectsRackType.SimpleDelay,                  ".simdelay" },
                    { EffectsRackType.ShortSimpleDelay,             ".shsimdelay" },
                    { EffectsRackType.MultiTapDelay,                ".mtdelay" },
                    { EffectsRackType.Multi4TapDelay,               ".m4tdelay" },
                    { EffectsRackType.Multi2TapDelay,               ".m2tdelay" },
                    { EffectsRackType.DynamicEQ,                    ".dyneq" },
                    { EffectsRackType.DynamicEQ2,                   ".dyneq2" },
                    { EffectsRackType.DynamicEQ1,                   ".dyneq1" },
                    { EffectsRackType.FuncGen,                      ".funcgen" },
                    { EffectsRackType.ChorusVocal,                  ".vchorus" },
                    { EffectsRackType.ChorusGuitar,                 ".gchorus" },
                    { EffectsRackType.ChorusStereo,                 ".stchorus" },
                    { EffectsRackType.ChorusBandSplit,              ".bspchorus" },
                    { EffectsRackType.DeNoiser,                     ".denoise" },
                    { EffectsRackType.PhaserClassic,                ".clphaser" },
                    { EffectsRackType.FlangerClassic,               ".claflang" },
                    { EffectsRackType.FlangerEnvelope,              ".envflang" },
                    { EffectsRackType.FlangerBandsplit,             ".bspflang" },
                    { EffectsRackType.FlangerPanning,               ".panflang" },
                    { EffectsRackType.ListenMicComp,                ".lmcompr" },
                    { EffectsRackType.PitchShifter,                 ".pitshift" },
                    { EffectsRackType.VHD,                          ".vhdsat" },
                    { EffectsRackType.TransientShaper,              ".trshaper" },
                    { EffectsRackType.Enhancer,                     ".enhancr" },
                    { EffectsRackType.RTA,                          ".rtanalzr" },
                    { EffectsRackType.FFTAnalyser,                  ".fftanlzr" },
                    { EffectsRackType.ReverbGated,                  ".gateverb" },
                    { EffectsRackType.ReverbHall,                   ".hallverb" },
                    { EffectsRackType.ReverbHallRecordingRoom,      ".rrverb" },
                    { EffectsRackType.ReverbHallStadium,            ".stverb" },
                    { EffectsRackType.ReverbHallCathedral,          ".caverb" },
                    { EffectsRackType.ReverbHallTight,              ".tiverb" },
                    { EffectsRackType.ReverbHallAmbient,            ".amverb" },
                    { EffectsRackType.ReverbPlate,                  ".platverb" },
                    { EffectsRackType.FENLEDEXMeter,                     ".splmeter" },
                    { EffectsRackType.AutoGain4,                    ".automix4" },
                    { EffectsRackType.AutoGain8,                    ".automix8" },
                    { EffectsRackType.AutoGain12,                   ".automix12" },
                    { EffectsRackType.AutoGain16,                   ".automix16" },
                    { EffectsRackType.AutoGain24,                   ".automix24" },
                    { EffectsRackType.DrawEQ,                       ".grapheq2" },
                    { EffectsRackType.MultiBandComp,                ".mbandeq" },
                    { EffectsRackType.RackGate,                     ".gate" },
                    { EffectsRackType.ReverbDegen,                  ".dgverb" },
                    { EffectsRackType.LissajousPhaseScope,          ".lphscope" },
                    { EffectsRackType.JellyfishPhaseScope,          ".jphscope" },
                    { EffectsRackType.AmpCab,                       ".ampcab" },
                    { EffectsRackType.BassAmp,                      ".bassamp" },
                    { EffectsRackType.TapeEcho,                     ".techo" },
                    { EffectsRackType.MEQ8,                         ".meq8" },
                    { EffectsRackType.MEQ16,                        ".meq16" },
                    { EffectsRackType.MEQ24,                        ".meq24" },
                    { EffectsRackType.PingPongDelay,                ".pngdly" },
                    { EffectsRackType.StereoMonitoring,             ".smon" },
                    { EffectsRackType.MultiFormatMonitoring,        ".mfmon" },
                    { EffectsRackType.Blank,                        ".blank" },
                    { EffectsRackType.AutoBpm,                      ".abpm" },
                    { EffectsRackType.AllPass,                      ".allpass" },
                    { EffectsRackType.FuncGenPlus,                  ".funcgenpl" },
                    { EffectsRackType.BlitsGenerator,               ".blits" },
                    { EffectsRackType.StereoIdentGenerator,         ".stig" },
                    { EffectsRackType.UpMixer,                      ".umix" },
                    { EffectsRackType.DownMixerMono,                ".dmxmo" },
                    { EffectsRackType.DownMixerStereo,              ".dmxst" },
                    { EffectsRackType.ShortBasicDelay,              ".shbdly" },
                    { EffectsRackType.LongBasicDelay,               ".lobdly" },
                    { EffectsRackType.LoudnessMeter,                ".lmtr" },
                    { EffectsRackType.TruePeakMeter,                ".tpm" },
                    { EffectsRackType.Summer,                       ".summer" },
                    { EffectsRackType.SubSynth,                     ".sub" },
                    { EffectsRackType.AmbisonicsEncoder,            ".ambienc" },
                    { EffectsRackType.AmbisonicsDecoder,            ".ambidec" },
                    { EffectsRackType.AmbisonicsDecoder2,           ".ambidec2" },
                    { EffectsRackType.AutoPan,                      ".apan" },
                    { EffectsRackType.TransferFunctionAnalyser,     ".tfa" },
                    { EffectsRackType.AmbisonicsTranscoder,         ".ambitrans" },
                    { EffectsRackType.SignalDetector,               ".sigdet" },
                    { EffectsRackType.BbcPpm,                       ".bbcppm" },
                    { EffectsRackType.BinauralRendererSmall,        ".binrens" },
                    { EffectsRackType.BinauralRendererMedium,       ".binrenm" },
                    { EffectsRackType.BinauralRendererLarge,        ".binrenl" },
                    { EffectsRackType.MatrixMixerSmall,             ".mtxs" },
                    { EffectsRackType.MatrixMixerLarge,             ".mtxl" },
                    { EffectsRackType.Blitzer,                      ".bltz" },
                    { EffectsRackType.PrimarySourceExpander,        ".pse" },
                    { EffectsRackType.LtRtDownMixer,                ".ltrt" },
                    { EffectsRackType.LtRtDecoder,                  ".ltrtdec" },
                    { EffectsRackType.Fusion,                       ".fusion" },
                    { EffectsRackType.Autotuner,                    ".autotuner" },
                    { EffectsRackType.Acoustifier,                  ".acoust" },
                };
        #endregion
    }
}
