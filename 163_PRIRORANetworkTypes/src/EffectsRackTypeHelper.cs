/*
 * Maps each effects rack type to the filename extension used for its files in the store, through
 * one static suffix table. GetFileExt reads that table forward and logs a warning for a type it
 * lacks. MakeReverseLookupDictionary hands the same table to ControlDictionary.ChangeCondition and
 * gets back a lookup keyed by suffix string. Both methods share the table, so supporting a new
 * rack type means adding one entry there, with a suffix no other entry uses.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
  /// <summary>
  /// Holds no state beyond the read-only table and trace source, and both are built once when the
  /// class is first used.
  /// </summary>
  public static class EffectsRackTypeHelper
  {
    // ReSharper disable once InconsistentNaming
    private static readonly SeverityTraceSource s_trace = new SeverityTraceSource( "EffectsRackTypeHelper" );

    //-----------------------------------------------------------------------------
    /// <summary>
    /// Suffix dictionary. This needs to work both ways (EffectsRackType->Suffix and Suffix->EffectsRackType)
    /// </summary>
    //-----------------------------------------------------------------------------
    private static readonly Dictionary<EffectsRackType, string> s_suffixByKey = new Dictionary<EffectsRackType, string>() 
    {
      { EffectsRackType.NoType                    , ""            },
      { EffectsRackType.GraphicEQ                 , ".grapheq"    },
      { EffectsRackType.Reverb                    , ".leverb"     },
      { EffectsRackType.DeEsser                   , ".desser"     },
      { EffectsRackType.ParametricEQ              , ".parameq"    },
      { EffectsRackType.Parametric6EQ             , ".param6eq"   },
      { EffectsRackType.BusComp                   , ".buscomp"    },
      { EffectsRackType.SimpleDelay               , ".simdelay"   },
      { EffectsRackType.ShortSimpleDelay          , ".shsimdelay" },
      { EffectsRackType.MultiTapDelay             , ".mtdelay"    },
      { EffectsRackType.Multi4TapDelay            , ".m4tdelay"   },
      { EffectsRackType.Multi2TapDelay            , ".m2tdelay"   },
      { EffectsRackType.DynamicEQ                 , ".dyneq"      },
      { EffectsRackType.DynamicEQ2                , ".dyneq2"     },
      { EffectsRackType.DynamicEQ1                , ".dyneq1"     },
      { EffectsRackType.FuncGen                   , ".funcgen"    },
      { EffectsRackType.ChorusVocal               , ".vchorus"    },
      { EffectsRackType.ChorusGuitar              , ".gchorus"    },
      { EffectsRackType.ChorusStereo              , ".stchorus"   },
      { EffectsRackType.ChorusBandSplit           , ".bspchorus"  },
      { EffectsRackType.DeNoiser                  , ".denoise"    },
      { EffectsRackType.PhaserClassic             , ".clphaser"   },
      { EffectsRackType.FlangerClassic            , ".claflang"   },
      { EffectsRackType.FlangerEnvelope           , ".envflang"   },
      { EffectsRackType.FlangerBandsplit          , ".bspflang"   },
      { EffectsRackType.FlangerPanning            , ".panflang"   },
      { EffectsRackType.ListenMicComp             , ".lmcompr"    },
      { EffectsRackType.PitchShifter              , ".pitshift"   },
      { EffectsRackType.VHD                       , ".vhdsat"     },
      { EffectsRackType.TransientShaper           , ".trshaper"   },
      { EffectsRackType.Enhancer                  , ".enhancr"    },
      { EffectsRackType.RTA                       , ".rtanalzr"   },
      { EffectsRackType.FFTAnalyser               , ".fftanlzr"   },
      { EffectsRackType.ReverbGated               , ".gateverb"   },
      { EffectsRackType.ReverbHall                , ".hallverb"   },
      { EffectsRackType.ReverbHallRecordingRoom   , ".rrverb"     },
      { EffectsRackType.ReverbHallStadium         , ".stverb"     },
      { EffectsRackType.ReverbHallCathedral       , ".caverb"     },
      { EffectsRackType.ReverbHallTight           , ".tiverb"     },
      { EffectsRackType.ReverbHallAmbient         , ".amverb"     },
      { EffectsRackType.ReverbPlate               , ".platverb"   },
      { EffectsRackType.FENLEDEXMeter                  , ".splmeter"   },
      { EffectsRackType.AutoGain4                 , ".automix4"   },
      { EffectsRackType.AutoGain8                 , ".automix8"   },
      { EffectsRackType.AutoGain12                , ".automix12"  },
      { EffectsRackType.AutoGain16                , ".automix16"  },
      { EffectsRackType.AutoGain24                , ".automix24"  },
      { EffectsRackType.DrawEQ                    , ".grapheq2"   },
      { EffectsRackType.MultiBandComp             , ".mbandeq"    },
      { EffectsRackType.RackGate                  , ".gate"       },
      { EffectsRackType.ReverbDegen               , ".dgverb"     },
      { EffectsRackType.LissajousPhaseScope       , ".lphscope"   },
      { EffectsRackType.JellyfishPhaseScope       , ".jphscope"   },
      { EffectsRackType.AmpCab                    , ".ampcab"     },
      { EffectsRackType.BassAmp                   , ".bassamp"    },
      { EffectsRackType.TapeEcho                  , ".techo"      },
      { EffectsRackType.MEQ8                      , ".meq8"       },
      { EffectsRackType.MEQ16                     , ".meq16"      },
      { EffectsRackType.MEQ24                     , ".meq24"      },
      { EffectsRackType.PingPongDelay             , ".pngdly"     },
      { EffectsRackType.StereoMonitoring          , ".smon"       },
      { EffectsRackType.MultiFormatMonitoring     , ".mfmon"      },
      { EffectsRackType.Blank                     , ".blank"      },
      { EffectsRackType.AutoBpm                   , ".abpm"       },
      { EffectsRackType.AllPass                   , ".allpass"    },
      { EffectsRackType.FuncGenPlus               , ".funcgenpl"  },
      { EffectsRackType.BlitsGenerator            , ".blits"      },
      { EffectsRackType.StereoIdentGenerator      , ".stig"       },
      { EffectsRackType.UpMixer                   , ".umix"       },
      { EffectsRackType.DownMixerMono             , ".dmxmo"      },
      { EffectsRackType.DownMixerStereo           , ".dmxst"      },
      { EffectsRackType.ShortBasicDelay           , ".shbdly"     },
      { EffectsRackType.LongBasicDelay            , ".lobdly"     },
      { EffectsRackType.LoudnessMeter             , ".lmtr"       },
      { EffectsRackType.TruePeakMeter             , ".tpm"        },
      { EffectsRackType.Summer                    , ".summer"     },
      { EffectsRackType.SubSynth                  , ".sub"        },
      { EffectsRackType.AmbisonicsEncoder         , ".ambienc"    },
      { EffectsRackType.AmbisonicsDecoder         , ".ambidec"    },
      { EffectsRackType.AmbisonicsDecoder2        , ".ambidec2"   },
      { EffectsRackType.AutoPan                   , ".apan"       },
      { EffectsRackType.TransferFunctionAnalyser  , ".tfa"        },
      { EffectsRackType.AmbisonicsTranscoder      , ".ambitrans"  },
      { EffectsRackType.SignalDetector            , ".sigdet"     },
      { EffectsRackType.BbcPpm                    , ".bbcppm"     },
      { EffectsRackType.BinauralRendererSmall     , ".binrens"    },
      { EffectsRackType.BinauralRendererMedium    , ".binrenm"    },
      { EffectsRackType.BinauralRendererLarge     , ".binrenl"    }
    };

    //------------------------------------------------
    /// <summary>
    /// Gets the filename extension for the effects rack in the store.
    /// </summary>
    //------------------------------------------------
    public static string GetFileExt(this EffectsRackType fxRackType)
    {
      // TryGetValue keeps an unmapped rack type from throwing KeyNotFoundException; ext is read
      // only when the lookup succeeds.
      string ext;
      // For example, EffectsRackType.Reverb finds its entry and returns ".leverb", while NoType
      // also finds an entry and returns the empty string it is mapped to.
      if (s_suffixByKey.TryGetValue(fxRackType, out ext))
      {
        return ext;
      }
      // An unmapped type is reported at Warning level with its name and event id 0, rather than
      // raised as an exception, so the caller keeps running.
      s_trace.TraceEvent(TraceEventType.Warning, 0, "EffectsRackTypeHelper.GetFileExt(): Warning, unknown EffectsRackType {0}", fxRackType);
      // This fallback equals the value NoType is mapped to, so a caller cannot tell the two cases
      // apart from the result; only the trace shows the difference. Callers that append text, such
      // as the ".fxpre" preset extension, then get that text with no effect-specific part.
      return "";
    }

    /// <summary>
    /// The result is keyed by suffix string with rack types as values, the reverse of the table's
    /// orientation. Since a Dictionary holds each key only once, this relies on every suffix in the
    /// table being distinct, as the table's summary requires.
    /// </summary>
    public static Dictionary<string, EffectsRackType> MakeReverseLookupDictionary()
    {
      // ChangeCondition receives the private table itself, so this is the only route by which code
      // outside the class reaches all suffixes at once.
      return ControlDictionary.ChangeCondition(s_suffixByKey);
    }

  }
}
