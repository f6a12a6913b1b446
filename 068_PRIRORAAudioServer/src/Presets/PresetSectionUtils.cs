/*
 * Maps regularities to processing sections and processing sections to auto sections through
 * ProcessingSectionHelpers, and parses section names back into enum values. Each lookup that finds
 * nothing logs to the shared trace source and returns an empty collection rather than null, so
 * callers get empty results for unknown input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Presets
{
    public static class PresetSectionUtils
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("PresetSectionUtils", SourceLevels.Information);

        public static IReadOnlyList<ProcessingSection> GetValidSectionsForRegularity(AssignerRegularity regularity)
        {
            if (ProcessingSectionHelpers.GetRegularityToProcessingSectionsMap()
                .TryGetValue(regularity, out var procSections))
            {
                // A regularity that is mapped but has no sections only raises a warning, and its
                // empty list is returned as is.
                if (procSections.Count == 0)
                    s_trace.TraceEvent(TraceEventType.Warning,
                        $"GetValidSectionsForRegularity: empty ProcessingSections for {regularity}");

                return procSections;
            }

            s_trace.TraceEvent(TraceEventType.Error, $"GetValidSectionsForRegularity: bad regularity {regularity}");
            return Array.Empty<ProcessingSection>();
        }

        public static IReadOnlyList<AutoSection> GetAutoSections(this ProcessingSection section)
        {
            if (ProcessingSectionHelpers.GetAutoSections(section, out var autoSections)) return autoSections;

            s_trace.TraceEvent(TraceEventType.Warning,
                $"GetAutoSections: no mapped AutoSections for {section}");
            return Array.Empty<AutoSection>();
        }

        /// <summary>
        /// The set drops auto sections that several processing sections share, so each appears
        /// once. The resulting list follows the set's enumeration order, not the input order.
        /// </summary>
        public static List<AutoSection> GetAutoSections(this IReadOnlyList<ProcessingSection> sections)
        {
            var autoSectionsHash = new HashSet<AutoSection>();

            foreach (var section in sections) autoSectionsHash.AddRange(section.GetAutoSections());

            return autoSectionsHash.ToList();
        }

        public static List<AutoSection> ParseAutoSectionsFromNames(IReadOnlyList<string> autoSectionNames)
        {
            var autoSectionsList = new List<AutoSection>();

            // Enum.TryParse here is case-sensitive and also accepts numeric strings. Names that
            // fail to parse are skipped with a warning, while duplicate names are kept.
            foreach (var name in autoSectionNames)
                if (Enum.TryParse<AutoSection>(name, out var parsedAutoSection))
                    autoSectionsList.Add(parsedAutoSection);
                else
                    s_trace.TraceEvent(TraceEventType.Warning, $"Failed to parse AutoSection name {name}");

            return autoSectionsList;
        }

        /// <summary>
        /// Works the same way as ParseAutoSectionsFromNames, but for ProcessingSection names;
        /// unparsable names are dropped, so the result can be shorter than the input.
        /// </summary>
        public static List<ProcessingSection> ParseProcSectionsFromNames(IReadOnlyList<string> procSectionNames)
        {
            var procSectionsList = new List<ProcessingSection>();
            foreach (var name in procSectionNames)
                if (Enum.TryParse<ProcessingSection>(name, out var parsedAutoSection))
                    procSectionsList.Add(parsedAutoSection);
                else
                    s_trace.TraceEvent(TraceEventType.Warning,
                        $"Failed to parse ProcessingSection name {name}");

            return procSectionsList;
        }
    }
}
