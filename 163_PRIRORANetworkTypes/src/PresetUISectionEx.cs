/*
 * Extension methods that turn a PresetUISection into the automation sections, file extension and
 * display text that go with it. Some answers depend on the console family, which is read from
 * Options.Options on every call: IsLiveFamily is checked first, then IsBroadcastFamily. Each
 * family has its own map from section to AutoSection and its own list of valid sections, while the
 * file extension table and display names are shared by both. When neither family flag is set, the
 * family-dependent methods throw InvalidOperationException. The tables are static readonly and
 * built once when the type initialises, and the arrays and lists are handed to callers by
 * reference, not as copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ProtoBuf;

using PRIRORA.UtilsLib;


namespace PRIRORA.NetworkTypes
{
    public static class PresetUISectionEx
    {
        /// <summary>
        /// Returns the stored AutoSection array for the section under the active family. For
        /// example, Fader gives {Fader, Solo} under live but five sections, including AutoMix and
        /// Fader2, under broadcast. A section the family does not map, such as Dynamics1 under live
        /// or Compressor under broadcast, throws rather than returning an empty array.
        /// </summary>
        public static AutoSection[] GetAutoSections(this PresetUISection pathElem)
        {
            // Live is checked before broadcast, so if both flags were set, the live tables would
            // be used.
            if (Options.Options.IsLiveFamily)
            {
                if (s_livePresetAutoSectionMap.ContainsKey(pathElem))
                {
                    return s_livePresetAutoSectionMap[pathElem];
                }
                else
                {
                    throw new InvalidOperationException("Bad preset type");
                }
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                if (s_broadcastPresetAutoSectionMap.ContainsKey(pathElem))
                {
                    return s_broadcastPresetAutoSectionMap[pathElem];
                }
                else
                {
                    throw new InvalidOperationException("Bad preset type");
                }
            }
            else
            {
                // Reached only when neither family flag is set; there is no fallback table.
                throw new InvalidOperationException("Cannot determine console family");
            }
        }

        /// <summary>
        /// Checks the section against the family's valid list, which is narrower than its map. Live
        /// maps Equaliser and WholePath but does not list them, so they return false here even
        /// though GetAutoSections still answers for them.
        /// </summary>
        public static bool IsPresetUISectionValidForConsoleFamily(this PresetUISection pathElem)
        {
            // Contains here is a linear search of a list of about a dozen entries.
            if (Options.Options.IsLiveFamily)
            {
                return s_liveValidPresetUISections.Contains(pathElem);
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                return s_broadcastValidPresetUISections.Contains(pathElem);
            }
            else
            {
                throw new InvalidOperationException("Cannot determine console family for preset UI section validation");
            }
        }

        /// <summary>
        /// Returns the family's list instance itself, in its declared order; a caller that edited
        /// it would change later answers from IsPresetUISectionValidForConsoleFamily.
        /// </summary>
        public static IList<PresetUISection> GetValidPresetUISections()
        {
            if (Options.Options.IsLiveFamily)
            {
                return s_liveValidPresetUISections;
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                return s_broadcastValidPresetUISections;
            }
            else
            {
                throw new InvalidOperationException("Cannot determine console family for preset UI section list");
            }
        }

        /// <summary>
        /// Converts each mapped AutoSection to its enum name with ToString and keeps the map's
        /// order; for example, live EqualiserBands gives ["EQ"]. It throws in the same cases as
        /// GetAutoSections.
        /// </summary>
        public static List<string> GetAutoSectionsStringList(this PresetUISection pathElem)
        {
            return GetAutoSections(pathElem).Select(autoSection => autoSection.ToString()).ToList();
        }

        /// <summary>
        /// Looks up the extension, with its leading dot, without regard to family. An unregistered
        /// value logs an error and returns "", which is also the registered result for None, so the
        /// two cases cannot be told apart by the result alone.
        /// </summary>
        public static string GetFileExtension(this PresetUISection pathElem)
        {
            if (s_fileExtFromSection.ContainsKey(pathElem))
            {
                return s_fileExtFromSection[pathElem];
            }
            else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("GetFileExtension: no registered file extension suffix for {0}", pathElem));
                return "";
            }
        }

        /// <summary>
        /// Unlike the other lookups, this never depends on the family and never throws: None, and
        /// any value without its own case, falls to the default and gives for example
        /// "Unknown:None".
        /// </summary>
        public static string FullDisplayName(this PresetUISection pathElem)
        {
            switch (pathElem)
            {
                case PresetUISection.Fader: return "Fader";
                case PresetUISection.Equaliser: return "EQ and Filters";
                case PresetUISection.EqualiserBands: return "EQ Bands";
                case PresetUISection.EqualiserFilters: return "Filters";
                case PresetUISection.Dynamics: return "Dynamics";
                case PresetUISection.Dynamics1: return "Dynamics 1";
                case PresetUISection.Dynamics2: return "Dynamics 2";
                case PresetUISection.Compressor: return "Compressor";
                case PresetUISection.Gate: return "Gate";
                case PresetUISection.DelayTime: return "Delay Time";
                case PresetUISection.DelayFilter: return "Delay All Pass";
                case PresetUISection.Flow: return "Process Order";
                case PresetUISection.Panner: return "Panner";
                case PresetUISection.Input: return "Input";
                case PresetUISection.MuteGroupVca: return "Mute group VCA";
                case PresetUISection.Inserts: return "Inserts";
                case PresetUISection.WholePath: return "Path Processing";
                case PresetUISection.Labels: return "Name, Ralvodor, Colour";
                case PresetUISection.Path: return "Path";
                case PresetUISection.VcaGrouping: return "VCA Grouping";
                case PresetUISection.None:
                default: return "Unknown:" + pathElem.ToString();
            }

        }

        /// <summary>
        /// Inverts s_fileExtFromSection through DictionaryHelperFunctions.MakeReverseLookup, so an
        /// extension can be mapped back to its section. The extensions in the table are all
        /// distinct, and that helper and its flag decide how duplicates or case are handled.
        /// </summary>
        public static Dictionary<string, PresetUISection> MakeReverseLookupDictionary()
        {
            return DictionaryHelperFunctions.MakeReverseLookup(s_fileExtFromSection, ignoreDuplicatesCaseInsensitive: false);
        }

        /// <summary>
        /// Used only by GetFileExtension, to report sections that have no registered extension.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource s_trace = new PRIRORA.Severity.SeverityTraceSource("PresetUISectionEx");

        /// <summary>
        /// Map that maps a single Preset section to a list of AutoSections (used for Preset score and Live Family increments)
        /// </summary>
        private static readonly Dictionary<PresetUISection, AutoSection[]> s_livePresetAutoSectionMap = new Dictionary<PresetUISection, AutoSection[]>
        {
            {PresetUISection.Fader,                     new []{AutoSection.Fader, AutoSection.Solo}},
            {PresetUISection.Equaliser,                 new []{AutoSection.EQ, AutoSection.Filter}},
            {PresetUISection.EqualiserBands,            new []{AutoSection.EQ}},
            {PresetUISection.EqualiserFilters,          new []{AutoSection.Filter}},
            {PresetUISection.Compressor,                new []{AutoSection.Compressor}},
            {PresetUISection.Gate,                      new []{AutoSection.Gate}},
            {PresetUISection.DelayTime,                 new []{AutoSection.Delay}},
            {PresetUISection.DelayFilter,               new []{AutoSection.AllPassFilter}},
            {PresetUISection.Panner,                    new []{AutoSection.Panning}},
            {PresetUISection.Input,                     new []{AutoSection.Input}},
            {PresetUISection.Inserts,                   new []{AutoSection.Inserts}},
            {PresetUISection.VcaGrouping,               new []{AutoSection.VcaGrouping}},
            {PresetUISection.WholePath,                 new []{AutoSection.Input,
                                                               AutoSection.Labels,
                                                               AutoSection.Delay,
                                                               AutoSection.Filter,
                                                               AutoSection.AllPassFilter,
                                                               AutoSection.EQ,
                                                               AutoSection.Compressor,
                                                               AutoSection.Gate,
                                                               AutoSection.Inserts,
                                                               AutoSection.Fader,
                                                               AutoSection.Panning,
                                                               AutoSection.VcaGrouping,
                                                               AutoSection.Output}},
            {PresetUISection.Labels,                    new [] {AutoSection.Labels }},
        };

        /// <summary>
        /// Every entry is also a key of s_livePresetAutoSectionMap, so a section that passes live
        /// validation can go to GetAutoSections without throwing; the reverse fails for Equaliser
        /// and WholePath.
        /// </summary>
        private static readonly List<PresetUISection> s_liveValidPresetUISections = new List<PresetUISection>
        {
            PresetUISection.Input,
            PresetUISection.Labels,
            PresetUISection.Fader,
            PresetUISection.Panner,
            PresetUISection.Inserts,
            PresetUISection.EqualiserFilters,
            PresetUISection.EqualiserBands,
            PresetUISection.Gate,
            PresetUISection.Compressor,
            PresetUISection.DelayFilter,
            PresetUISection.DelayTime,
            PresetUISection.VcaGrouping,
        };

        /// <summary>
        /// Differs from the live map in both keys and contents: Fader also covers AutoMix,
        /// VcaGrouping and Fader2, Input also covers Output, and dynamics are split into Dynamics1
        /// and Dynamics2 instead of Compressor and Gate. Flow is mapped only here, and there are no
        /// keys for Inserts, DelayFilter, VcaGrouping or WholePath.
        /// </summary>
        private static readonly Dictionary<PresetUISection, AutoSection[]> s_broadcastPresetAutoSectionMap = new Dictionary<PresetUISection, AutoSection[]>
        {
            {PresetUISection.Fader,                     new []{AutoSection.Fader,
                                                               AutoSection.Solo,
                                                               AutoSection.AutoMix,
                                                               AutoSection.VcaGrouping,
                                                               AutoSection.Fader2}},
            {PresetUISection.Equaliser,                 new []{AutoSection.EQ, AutoSection.Filter}},
            {PresetUISection.EqualiserBands,            new []{AutoSection.EQ}},
            {PresetUISection.EqualiserFilters,          new []{AutoSection.Filter}},
            {PresetUISection.Dynamics1,                 new []{AutoSection.Dynamics1}},
            {PresetUISection.Dynamics2,                 new []{AutoSection.Dynamics2}},
            {PresetUISection.DelayTime,                 new []{AutoSection.Delay}},
            {PresetUISection.Panner,                    new []{AutoSection.Panning}},
            {PresetUISection.Input,                     new []{AutoSection.Input,
                                                               AutoSection.Output}},
            {PresetUISection.Flow,                      new []{AutoSection.ProcessingOrder}},
            {PresetUISection.Labels,                    new [] {AutoSection.Labels }},
        };

        /// <summary>
        /// Every entry is also a key of s_broadcastPresetAutoSectionMap; Equaliser is mapped there
        /// but not listed here.
        /// </summary>
        private static readonly List<PresetUISection> s_broadcastValidPresetUISections = new List<PresetUISection>
        {
            PresetUISection.Input,
            PresetUISection.Labels,
            PresetUISection.Flow,
            PresetUISection.Fader,
            PresetUISection.Panner,
            PresetUISection.EqualiserFilters,       // HPF controls, Bell Q
            PresetUISection.EqualiserBands,         // EQ
            PresetUISection.Dynamics1,              // Dynamics Sections
            PresetUISection.Dynamics2,
            PresetUISection.DelayTime
        };

        /// <summary>
        /// Holds the same 21 values that FullDisplayName names, None included, so GetFileExtension
        /// logs only for values outside this set. Dynamics, MuteGroupVca and Path have extensions
        /// here but appear in neither family's map.
        /// </summary>
        private static readonly Dictionary<PresetUISection, string> s_fileExtFromSection = new Dictionary<PresetUISection, string>
        {
            {PresetUISection.None, ""},
            {PresetUISection.Fader, ".fader"},
            {PresetUISection.Equaliser, ".eq"},
            {PresetUISection.EqualiserBands, ".eqband"},
            {PresetUISection.EqualiserFilters, ".eqfilt"},
            {PresetUISection.Dynamics, ".dyn"},
            {PresetUISection.Dynamics1, ".dyn1"},
            {PresetUISection.Dynamics2, ".dyn2"},
            {PresetUISection.Compressor, ".comp"},
            {PresetUISection.Gate, ".gate" },
            {PresetUISection.DelayTime, ".deltime"},
            {PresetUISection.DelayFilter, ".delfilt"},
            {PresetUISection.Flow, ".flow"},
            {PresetUISection.Panner, ".pan"},
            {PresetUISection.Input, ".input"},
            {PresetUISection.MuteGroupVca, ".mutegpvca"},
            {PresetUISection.Inserts, ".insert"},
            {PresetUISection.WholePath, ".path"},
            {PresetUISection.Labels, ".name"},
            {PresetUISection.Path, ".pathstore"},
            {PresetUISection.VcaGrouping, ".vcagrp"}
        };
    }
}
