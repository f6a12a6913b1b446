/*
 * Maps each PresetUISection to the automation sections it covers, lists which sections are valid,
 * and gives each section a file extension and a display name. The section mapping and the valid
 * lists depend on the console family. The live tables are checked first through
 * Options.Options.IsLiveFamily, then the broadcast tables, so a live flag wins if both flags are
 * set. If neither flag is set, those methods throw InvalidOperationException. File extensions,
 * display names and the reverse lookup do not depend on the family.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes {
	public static class PresetUISectionEx {
		#region Data

		/// <summary>
		/// Used only by GetFileExtension to log sections that have no registered extension.
		/// </summary>
		static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(PresetUISectionEx));

		/// <summary>
		/// The live map also holds Equaliser and WholePath, which are missing from the live valid
		/// list, so GetAutoSections answers for them even though
		/// IsPresetUISectionValidForConsoleFamily returns false.
		/// </summary>
		static readonly Dictionary<PresetUISection, AutoSection[]> s_livePresetAutoSectionMap = new Dictionary<PresetUISection, AutoSection[]> {
			[PresetUISection.Fader] = new[] { AutoSection.Fader, AutoSection.Solo},
			[PresetUISection.Equaliser] = new[] { AutoSection.EQ, AutoSection.Filter },
			[PresetUISection.EqualiserBands] = new[] { AutoSection.EQ },
			[PresetUISection.EqualiserFilters] = new[] { AutoSection.Filter },
			[PresetUISection.Compressor] = new[] { AutoSection.Compressor },
			[PresetUISection.Gate] = new[] { AutoSection.Gate },
			[PresetUISection.DelayTime] = new[] { AutoSection.Delay },
			[PresetUISection.DelayFilter] = new[] { AutoSection.AllPassFilter },
			[PresetUISection.Panner] = new[] { AutoSection.Panning },
			[PresetUISection.Input] = new[] { AutoSection.Input },
			[PresetUISection.Inserts] = new[] { AutoSection.Inserts },
			[PresetUISection.VcaGrouping] = new[] { AutoSection.VcaGrouping },

			[PresetUISection.WholePath] = new[] { AutoSection.Input, AutoSection.Labels, AutoSection.Delay, AutoSection.Filter, AutoSection.AllPassFilter, AutoSection.EQ, AutoSection.Compressor, AutoSection.Gate, AutoSection.Inserts, AutoSection.Fader, AutoSection.Panning, AutoSection.VcaGrouping, AutoSection.Output },
			[PresetUISection.Labels] = new[] { AutoSection.Labels },

		};

		/// <summary>
		/// The order of this list is the order GetValidPresetUISections returns for live consoles.
		/// </summary>
		static readonly List<PresetUISection> s_liveValidPresetUISections = new List<PresetUISection> {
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
			PresetUISection.VcaGrouping
		};

		// For broadcast it will be different since sections are different names and multiple enums will map to the same section
		static readonly Dictionary<PresetUISection, AutoSection[]> s_broadcastPresetAutoSectionMap = new Dictionary<PresetUISection, AutoSection[]> {
			[PresetUISection.Fader] = new[] { AutoSection.Fader, AutoSection.Solo, AutoSection.AutoMix, AutoSection.VcaGrouping, AutoSection.Fader2 },
			[PresetUISection.Equaliser] = new[] { AutoSection.EQ, AutoSection.Filter },
			[PresetUISection.EqualiserBands] = new[] { AutoSection.EQ },
			[PresetUISection.EqualiserFilters] = new[] { AutoSection.Filter },
			[PresetUISection.Dynamics1] = new[] { AutoSection.Dynamics1 },
			[PresetUISection.Dynamics2] = new[] { AutoSection.Dynamics2 },
			[PresetUISection.DelayTime] = new[] { AutoSection.Delay },
			[PresetUISection.Panner] = new[] { AutoSection.Panning },
			[PresetUISection.Input] = new[] { AutoSection.Input, AutoSection.Output },
			[PresetUISection.Flow] = new[] { AutoSection.ProcessingOrder },
			[PresetUISection.Labels] = new[] { AutoSection.Labels }
		};

		/// <summary>
		/// Broadcast has no Compressor, Gate, Inserts, DelayFilter, VcaGrouping or WholePath
		/// entries; asking GetAutoSections for these on broadcast throws.
		/// </summary>
		static readonly List<PresetUISection> s_broadcastValidPresetUISections = new List<PresetUISection> {
			PresetUISection.Input,
			PresetUISection.Labels,
			PresetUISection.Flow,
			PresetUISection.Fader,
			PresetUISection.Panner,
			PresetUISection.EqualiserFilters,
			PresetUISection.EqualiserBands,
			PresetUISection.Dynamics1,
			PresetUISection.Dynamics2,
			PresetUISection.DelayTime
		};

		/// <summary>
		/// All 21 extensions here are distinct, with "" for None. A new extension must stay unique,
		/// because the reverse lookup is keyed by extension.
		/// </summary>
		static readonly Dictionary<PresetUISection, string> s_fileExtFromSection = new Dictionary<PresetUISection, string> {
			[PresetUISection.None] = "",
			[PresetUISection.Fader] = ".fader",
			[PresetUISection.Equaliser] = ".eq",
			[PresetUISection.EqualiserBands] = ".eqband",
			[PresetUISection.EqualiserFilters] = ".eqfilt",
			[PresetUISection.Dynamics] = ".dyn",
			[PresetUISection.Dynamics1] = ".dyn1",
			[PresetUISection.Dynamics2] = ".dyn2",
			[PresetUISection.Compressor] = ".comp",
			[PresetUISection.Gate] = ".gate",
			[PresetUISection.DelayTime] = ".deltime",
			[PresetUISection.DelayFilter] = ".delfilt",
			[PresetUISection.Flow] = ".flow",
			[PresetUISection.Panner] = ".pan",
			[PresetUISection.Input] = ".input",
			[PresetUISection.MuteGroupVca] = ".mutegpvca",
			[PresetUISection.Inserts] = ".insert",
			[PresetUISection.WholePath] = ".path",
			[PresetUISection.Labels] = ".name",
			[PresetUISection.Path] = ".pathstore",
			[PresetUISection.VcaGrouping] = ".vcagrp"
		};

		#endregion

		/// <summary>
		/// Returns the stored array itself, so a change made by the caller alters the map for every
		/// later call. A section missing from the current family's map throws "Bad preset type",
		/// for example Gate on broadcast.
		/// </summary>
		public static AutoSection[] GetAutoSections(this PresetUISection pathElem) {
			if (Options.Options.IsLiveFamily) {
				if (s_livePresetAutoSectionMap.ContainsKey(pathElem)) {
					return s_livePresetAutoSectionMap[pathElem];
				}

				throw new InvalidOperationException("Bad preset type");
			}
			if (Options.Options.IsBroadcastFamily) {
				if (s_broadcastPresetAutoSectionMap.ContainsKey(pathElem)) {
					return s_broadcastPresetAutoSectionMap[pathElem];
				}

				throw new InvalidOperationException("Bad preset type");
			}
			throw new InvalidOperationException("Cannot determine console family");
		}

		/// <summary>
		/// Returns false for sections outside the family's list rather than throwing; only an
		/// unknown family throws.
		/// </summary>
		public static bool IsPresetUISectionValidForConsoleFamily(this PresetUISection pathElem) {
			if (Options.Options.IsLiveFamily) {
				return s_liveValidPresetUISections.Contains(pathElem);
			}
			if (Options.Options.IsBroadcastFamily) {
				return s_broadcastValidPresetUISections.Contains(pathElem);
			}

			throw new InvalidOperationException("Cannot determine console family for preset UI section validation");
		}

		/// <summary>
		/// Returns the stored list rather than a copy, so any change made through the result is
		/// seen by all later callers.
		/// </summary>
		public static IList<PresetUISection> GetValidPresetUISections() {
			if (Options.Options.IsLiveFamily) {
				return s_liveValidPresetUISections;
			}
			if (Options.Options.IsBroadcastFamily) {
				return s_broadcastValidPresetUISections;
			}

			throw new InvalidOperationException("Cannot determine console family for preset UI section list");
		}

		/// <summary>
		/// Produces enum member names and passes on any exception from GetAutoSections; for
		/// example, live Equaliser gives ["EQ", "Filter"].
		/// </summary>
		public static List<string> GetAutoSectionsStringList(this PresetUISection pathElem) {
			return pathElem.GetAutoSections().Select(autoSection => autoSection.ToString()).ToList();
		}

		/// <summary>
		/// A missing section is logged as an error and yields "", the same value None maps to, so
		/// the return value alone does not tell the two apart.
		/// </summary>
		public static string GetFileExtension(this PresetUISection pathElem) {
			if (s_fileExtFromSection.ContainsKey(pathElem)) {
				return s_fileExtFromSection[pathElem];
			}
			s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(GetFileExtension)}: no registered file extension suffix for {pathElem}");

			return "";
		}

		public static string FullDisplayName(this PresetUISection pathElem) {
			switch (pathElem) {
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
				// None and any value not listed yield "Unknown:" plus the member name, for example
				// "Unknown:None".
				case PresetUISection.None:
				default:
					return "Unknown:" + pathElem;
			}
		}

		/// <summary>
		/// Builds the dictionary from extension string back to section, so a file suffix can be
		/// turned back into its PresetUISection.
		/// </summary>
		public static Dictionary<string, PresetUISection> MakeReverseLookupDictionary() { return s_fileExtFromSection.MakeReverseLookup(false); }
	}

}
