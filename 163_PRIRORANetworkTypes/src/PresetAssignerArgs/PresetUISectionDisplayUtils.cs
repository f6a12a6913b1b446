/*
 * Maps each preset UI section to an optional handler that turns the regularity a preset was saved
 * with into the regularities it may be loaded into. That map is used both to build a display name
 * for a stored preset and to decide whether a stored preset fits a target section and regularity.
 * A section missing from the map counts as unknown: its name is "?" and it is never compatible.
 * Loading a preset into a different section is refused until AllowCrossLoading registers that pair
 * in a static map shared by every caller, so registration must come before the compatibility
 * checks that depend on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.NetworkTypes.PresetAssignerArgs
{
    /// <summary>
    /// As in DisplayUtils, but here this is to do with what is looked up in the Preset Database:
    /// util code to make descriptive names for result sets from preset DB lookup (preset lister) and
    /// determine usefulness of presets from Preset DB lookup (preset exchange process)
    /// </summary>
    public static class PresetUISectionDisplayUtils
    {
        /// <summary>
        /// A null handler means presets of that section fit any regularity. The three non-null
        /// handlers each return a one-element list holding the saved regularity, so WholePath,
        /// Input and Fader presets only match the same regularity they were saved with.
        /// </summary>
        private static readonly Dictionary<PresetUISection, PresetUISectionRegMapData> s_sectionToDataMap = new Dictionary<PresetUISection, PresetUISectionRegMapData>()
        {
            {PresetUISection.WholePath, new PresetUISectionRegMapData(SpecificWholePathRegularities) },
            {PresetUISection.EqualiserFilters, new PresetUISectionRegMapData(null) },
            {PresetUISection.EqualiserBands, new PresetUISectionRegMapData(null) },
            {PresetUISection.Equaliser, new PresetUISectionRegMapData(null) },
            {PresetUISection.Panner, new PresetUISectionRegMapData(null) },
            {PresetUISection.Input, new PresetUISectionRegMapData(SpecificInputRegularities) },
            {PresetUISection.Fader, new PresetUISectionRegMapData(SpecificFaderRegularities) },
            {PresetUISection.Compressor, new PresetUISectionRegMapData(null) },
            {PresetUISection.Gate, new PresetUISectionRegMapData(null) },
            {PresetUISection.DelayFilter, new PresetUISectionRegMapData(null) },
            {PresetUISection.DelayTime, new PresetUISectionRegMapData(null) },
            {PresetUISection.Dynamics1, new PresetUISectionRegMapData(null) },
            {PresetUISection.Dynamics2, new PresetUISectionRegMapData(null) },
            {PresetUISection.Flow, new PresetUISectionRegMapData(null) },
            {PresetUISection.Labels, new PresetUISectionRegMapData(null) },
        };

        /// <summary>
        /// Starts empty and is filled only by AllowCrossLoading; keys are source sections and
        /// values the target sections they may load into, one direction per pair.
        /// </summary>
        private static readonly Dictionary<PresetUISection, HashSet<PresetUISection>> s_crossLoadingMap = new Dictionary<PresetUISection, HashSet<PresetUISection>>();


        public static string MakeDescriptiveName(PathPresetFileMetadata data)
        {
            if (s_sectionToDataMap.ContainsKey(data.SavedPresetUISection))
            {
                if (s_sectionToDataMap[data.SavedPresetUISection].HasSpecificRegularities)
                {
                    // Uses the first regularity the handler yields, so handlers must return at
                    // least one item; with the current handlers this is the saved regularity,
                    // giving e.g. "<label of saved regularity> <Fader full name>".
                    return AssignerRegularityHelper.Label(s_sectionToDataMap[data.SavedPresetUISection].SpecificRegularitiesHan(data.SavedPresetPathRegularity).First()) + " " + PresetUISectionEx.FullDisplayName(data.SavedPresetUISection);
                }
                return PresetUISectionEx.FullDisplayName(data.SavedPresetUISection);
            }
            return "?";
        }

        public static bool PresetDataIsCompatible(PathPresetFileMetadata theData, PresetUISection targetsection, AssignerRegularity targetRegularity)
        {
            // Sections are checked before regularities; a cross-loaded preset is then judged by
            // the saved section's map entry, not the target's.
            if (!(theData.SavedPresetUISection == targetsection ||
                CrossLoadingAllowed(theData.SavedPresetUISection, targetsection)))
            {
                return false;
            }
            if (!s_sectionToDataMap.ContainsKey(theData.SavedPresetUISection))
            {
                return false;
            }
            if (!s_sectionToDataMap[theData.SavedPresetUISection].HasSpecificRegularities)
            {
                return true;
            }
            // For a Fader preset saved with regularity R this is true only when targetRegularity
            // equals R.
            return s_sectionToDataMap[theData.SavedPresetUISection].SpecificRegularitiesHan(theData.SavedPresetPathRegularity).Contains(targetRegularity);
        }

        /// <summary>
        /// Whether a section of a whole-path preset can be stored or recalled for a path of this
        /// regularity: the section must have an entry in the map, and a section with specific
        /// regularities must list the regularity itself.
        /// </summary>
        public static bool IsPresetFilterAvailableForRegularity(AssignerRegularity regularity, PresetUISection section)
        {
            // Passing the same regularity as source and target always succeeds for mapped sections
            // with the current handlers, since each returns a list holding its input.
            return PresetSectionIsCompatible(section, regularity, regularity);
        }

        /// <summary>
        /// As PresetDataIsCompatible, for a section saved with sourceRegularity and loaded into a
        /// path of targetRegularity, without the cross-loading test.
        /// </summary>
        public static bool PresetSectionIsCompatible(PresetUISection section, AssignerRegularity sourceRegularity, AssignerRegularity targetRegularity)
        {
            if (!s_sectionToDataMap.ContainsKey(section))
            {
                return false;
            }
            if (!s_sectionToDataMap[section].HasSpecificRegularities)
            {
                return true;
            }
            // Example: Input saved with A and loaded into B yields list {A}, which lacks B, so
            // false.
            return s_sectionToDataMap[section].SpecificRegularitiesHan(sourceRegularity).Contains(targetRegularity);
        }

        private class PresetUISectionRegMapData
        {
            public PresetUISectionRegMapData(RegularitiesForSavedRegularityHandler han)
            {
                SpecificRegularitiesHan = han;
            }
            /// <summary>
            /// Null here switches off the regularity check for the section.
            /// </summary>
            public RegularitiesForSavedRegularityHandler SpecificRegularitiesHan { get; set; }
            public bool HasSpecificRegularities { get { return SpecificRegularitiesHan != null; } }
        }

        /// <summary>
        /// Registers one direction only; loading back from crossLoadTo needs a separate call, and
        /// repeating a pair changes nothing because the set ignores duplicates.
        /// </summary>
        public static void AllowCrossLoading(PresetUISection crossLoadFrom, PresetUISection crossLoadTo)
        {
            HashSet<PresetUISection> crossLoadTargets;
            if (!s_crossLoadingMap.TryGetValue(crossLoadFrom, out crossLoadTargets))
            {
                // The assignment inside Add keeps the new set in crossLoadTargets so the target is
                // added to the stored set.
                s_crossLoadingMap.Add(crossLoadFrom, crossLoadTargets = new HashSet<PresetUISection>());
            }
            crossLoadTargets.Add(crossLoadTo);
        }

        private static bool CrossLoadingAllowed(PresetUISection crossLoadFrom, PresetUISection crossLoadTo)
        {
            HashSet<PresetUISection> crossLoadTargets;
            // A source with no registrations yields false rather than throwing.
            if (s_crossLoadingMap.TryGetValue(crossLoadFrom, out crossLoadTargets) && crossLoadTargets.Contains(crossLoadTo))
            {
                return true;
            }
            return false;
        }

        private delegate List<AssignerRegularity> RegularitiesForSavedRegularityHandler(AssignerRegularity savedRegularity);

        /// <summary>
        /// Each of these returns a new list containing only the given regularity.
        /// </summary>
        public static List<AssignerRegularity> SpecificWholePathRegularities(AssignerRegularity reg) { return new List<AssignerRegularity>() { reg }; }
        public static List<AssignerRegularity> SpecificInputRegularities(AssignerRegularity reg) { return new List<AssignerRegularity>() { reg }; }
        public static List<AssignerRegularity> SpecificFaderRegularities(AssignerRegularity reg) { return new List<AssignerRegularity>() { reg }; }


    }
}
