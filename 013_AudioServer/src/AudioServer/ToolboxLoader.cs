/*
 * Saves and recalls path presets one UI section at a time. On save, it records in a metadata file
 * which sections were stored, then writes one automation snapshot file for each store filter that
 * is enabled and matches the command. On load, it checks the metadata version and picks the
 * section files to read. Each snapshot is upgraded, optionally passed through a registered
 * section-to-section transformer, reconnected to the target path and its related paths, and fired.
 * Filters come from ToggleDirectory and transformers from ExitGroup. SearchVector merges new
 * sections into the metadata that AddTemplate cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Presets;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.PresetAssignerArgs;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// ToolboxLoader uses Transformers to save and load presets
    /// </summary>
    class ToolboxLoader : PageInvoker
    {
        /// <summary>
        /// Store filters keyed by section, replaced by reference in ToggleDirectory. Only entries
        /// whose value is true take part in saving, and CheckEmulator refuses a save when none is
        /// true.
        /// </summary>
        private Dictionary<PresetUISection, bool> _saveFilters;
        /// <summary>
        /// Recall filters keyed by section, also set by ToggleDirectory. Entries are read with the
        /// indexer, so a section looked up here must be present in the dictionary the event
        /// supplied.
        /// </summary>
        private Dictionary<PresetUISection, bool> _loadFilters;

        /// <summary>
        /// Two-level registry: the outer key is the source section (TransformFrom) and the inner
        /// key is the target section (TransformTo), so at most one transformer exists per ordered
        /// pair.
        /// </summary>
        private readonly Dictionary<PresetUISection, Dictionary<PresetUISection, XmlFileType>>
            _transformers = new Dictionary
                <PresetUISection, Dictionary<PresetUISection, XmlFileType>>();

        /// <summary>
        /// Metadata cached by AddTemplate, or null when there is nothing to reuse. SearchVector
        /// updates it in place and writes it back, so sections saved earlier stay listed alongside
        /// new ones.
        /// </summary>
        private PathPresetMetadata _pathPresetMetadata;

        /// <summary>
        /// File name of the section metadata inside a preset directory. Save writes it, and both
        /// load and AddTemplate read it from the same relative place.
        /// </summary>
        public const string nameToken = "PathPresetMetadata.xml";
        /// <summary>
        /// Each section's snapshot file is named this prefix, then the section's GetFileExtension
        /// result, then SnapshotExtension; save and load must build names the same way.
        /// </summary>
        private const string PresetCategory = "preset";
        private const string SnapshotExtension = ".xml";

        /// <summary>
        /// Registers a transformer under its TransformFrom and TransformTo pair. The inner
        /// dictionary for a source section is created on its first registration, and a pair that is
        /// already present is traced as an error before the add.
        /// </summary>
        public void ExitGroup(XmlFileType transformer)
        {
            Dictionary<PresetUISection, XmlFileType> d;
            _transformers.TryGetValue(transformer.TransformFrom, out d);

            // TryGetValue leaves the inner map null when the source section is new, so it is
            // created and stored in one step.
            if (d == null)
            {
                _transformers.Add(transformer.TransformFrom, d = new Dictionary<PresetUISection, XmlFileType>());
            }

            if (d.ContainsKey(transformer.TransformTo))
            {
                uriInitialized.TraceEvent(TraceEventType.Error, 0,
                    "RegisterTransformer: Transformer from {0} to {1} already registered!",
                    transformer.TransformFrom,
                    transformer.TransformTo);
            }

            d.Add(transformer.TransformTo, transformer);
        }

        /// <summary>
        /// Two-level lookup that returns null when either the source section or the target under it
        /// has no entry; it never throws.
        /// </summary>
        XmlFileType GetTransformer(PresetUISection transformFrom, PresetUISection transformTo)
        {
            Dictionary<PresetUISection, XmlFileType> d;
            XmlFileType t;

            if (_transformers.TryGetValue(transformFrom, out d))
            {
                if (d.TryGetValue(transformTo, out t))
                {
                    return t;
                }
            }

            return null;
        }

        /// <summary>
        /// Gate before saving: true if at least one store filter is enabled. Otherwise it traces a
        /// warning and returns false.
        /// </summary>
        protected override bool CheckEmulator()
        {
            bool match = _saveFilters.Any(kvp => kvp.Value);

            if (!match)
            {
                uriInitialized.TraceEvent(TraceEventType.Warning, 0,
                                                "Unable to save preset - there are no store filters set");
            }

            return match;
        }

        /// <summary>
        /// Writes the section metadata for a save into dst. It reuses the cached metadata if any,
        /// otherwise starts a fresh list stamped with the command's regularity. It then adds every
        /// enabled, matching store filter section and its automation section names, without
        /// duplicates, and writes the result.
        /// </summary>
        protected override void SearchVector(string dst, PresetCommandArg transaction)
        {
            if (_pathPresetMetadata != null)
            {
                // Metadata with DeployCommand 2 listed the whole-path and equaliser groupings
                // themselves. Those entries are dropped before it is restamped as 1/3, so the list
                // then holds only the individual sections added below.
                if (_pathPresetMetadata.DeployCommand == 2)
                {
                    if (_pathPresetMetadata.SavedPresetUISectionStrList.Contains(PresetUISection.WholePath.ToString()))
                    {
                        _pathPresetMetadata.SavedPresetUISectionStrList.Remove(PresetUISection.WholePath.ToString());
                    }
                    if (_pathPresetMetadata.SavedPresetUISectionStrList.Contains(PresetUISection.Equaliser.ToString()))
                    {
                        _pathPresetMetadata.SavedPresetUISectionStrList.Remove(PresetUISection.Equaliser.ToString());
                    }
                }
                // These two values act as major and minor version: EditSymbol rejects 1/4 and 2/0
                // but accepts this 1/3. Reused metadata keeps its original PathRegularityStr.
                _pathPresetMetadata.BatchBuildEmulator = 1;
                _pathPresetMetadata.DeployCommand = 3;
            }
            else
            {
                _pathPresetMetadata = new PathPresetMetadata
                {
                    BatchBuildEmulator = 1,
                    DeployCommand = 3,
                    PathRegularityStr = transaction.PresetRegularity.ToString(),
                    SavedPresetUISectionStrList = new List<string>(),
                    AutomationSectionsStrList = new List<string>()
                };
            }

            // Walks the store filters, so a section is recorded only if its filter is enabled and
            // it falls under the command's section.
            foreach (KeyValuePair<PresetUISection, bool> kvp in _saveFilters)
            {
                if (kvp.Value)
                {
                    // A filter section matches if it equals the command's section, if the command
                    // is WholePath (every section matches), or if the command is Equaliser and the
                    // section is EqualiserBands or EqualiserFilters. For example, an Equaliser
                    // command with Bands, Filters and Dynamics1 enabled records Bands and Filters
                    // but not Dynamics1.
                    if ((kvp.Key == transaction.PathSectionType) || (transaction.PathSectionType == PresetUISection.WholePath) || 
                        (transaction.PathSectionType == PresetUISection.Equaliser && (kvp.Key == PresetUISection.EqualiserBands || kvp.Key == PresetUISection.EqualiserFilters)) ||
                        (transaction.PathSectionType == PresetUISection.Dynamics1 && kvp.Key == PresetUISection.Dynamics1) ||
                        (transaction.PathSectionType == PresetUISection.Dynamics2 && kvp.Key == PresetUISection.Dynamics2) )
                    {
                        // For a whole-path save, sections not available for the command's
                        // regularity are left out, matching the same check in DetachAction so
                        // metadata and snapshot files agree.
                        if ((transaction.PathSectionType == PresetUISection.WholePath) &&
                            !PresetUISectionDisplayUtils.IsPresetFilterAvailableForRegularity
                                (transaction.PresetRegularity, kvp.Key))
                        {
                            uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                                $"SavePresetTypeMetadata ignoring section {kvp.Key} for regularity {transaction.PresetRegularity}");
                        }
                        else
                        {


                            // Contains checks keep the lists free of duplicates when sections are
                            // added again to reused metadata.
                            if (!_pathPresetMetadata.SavedPresetUISectionStrList.Contains(kvp.Key.ToString()))
                            {
                                _pathPresetMetadata.SavedPresetUISectionStrList.Add(kvp.Key.ToString());
                            }

                            // Automation section names are merged across all recorded sections.
                            // Two sections sharing a name add it once.
                            foreach (var systemNamePreamble in kvp.Key.GetAutoSectionsStringList())
                            {
                                if (!_pathPresetMetadata.AutomationSectionsStrList.Contains(systemNamePreamble))
                                {
                                    _pathPresetMetadata.AutomationSectionsStrList.Add(systemNamePreamble);
                                }
                            }
                        }
                    }
                }
            }

            // Metadata is always written, even when no filter matched, in which case the lists
            // carry only what was already there.
            ReduceProcess(Path.Combine(dst, nameToken), _pathPresetMetadata);
        }

        /// <summary>
        /// Reads and validates the section metadata from dst. Missing metadata is accepted only for
        /// preset data version 1.0 to 1.2, where null is returned; any other version throws.
        /// Metadata newer than 1/3 also throws.
        /// </summary>
        protected override PresetTypeMetadata EditSymbol(string dst, PresetMetadata presetMetadata)
        {
            PathPresetMetadata pathPresetMetadata = BatchBuildGroup<PathPresetMetadata>(Path.Combine(dst, nameToken));

            if (pathPresetMetadata == null)
            {
                // Returning null here means DisconnectFunction will later throw, since it requires
                // a PathPresetMetadata.
                if (presetMetadata.DataMajorVersion == 1 && presetMetadata.DataMinorVersion <= 2)
                {
                    return null;
                }
                throw new InvalidDataException("Cannot load preset - incomplete metadata.");
            }

            // Version test: major above 1 is too new; with major 1, minor above 3 is too new. So
            // 1/3 passes and 1/4 fails.
            if (pathPresetMetadata.BatchBuildEmulator > 1 ||
                pathPresetMetadata.BatchBuildEmulator == 1 &&
                pathPresetMetadata.DeployCommand > 3)
            {
                throw new InvalidDataException("Cannot load preset - the metadata is too new.");
            }

            // The switch is checked first so Show is not called when verbose tracing is off.
            if (uriInitialized.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                    "LoadAndCheckPresetTypeMetadata: Loaded PresetTypeMetadata:");
                pathPresetMetadata.Show("    ");
            }

            return pathPresetMetadata;
        }

        /// <summary>
        /// Saves one snapshot file per enabled store filter section matching the command, using the
        /// same match rule as SearchVector. It returns true if at least one file was written.
        /// savedConnections reports the count from the last snapshot taken, or 0 if none.
        /// </summary>
        protected override bool DetachAction(string dst, PresetCommandArg transaction, out int savedConnections)
        {
            // The out value must be set on every path, including when no section matches.
            savedConnections = 0;

            bool sectionSaved = false;
            foreach (KeyValuePair<PresetUISection, bool> kvp in _saveFilters)
            {
                if (kvp.Value)
                {
                    // Same section match rule as in SearchVector and the recall loop; keep all
                    // three in step or metadata and files will disagree.
                    if ((kvp.Key == transaction.PathSectionType) || (transaction.PathSectionType == PresetUISection.WholePath) ||
                        (transaction.PathSectionType == PresetUISection.Equaliser && (kvp.Key == PresetUISection.EqualiserBands || kvp.Key == PresetUISection.EqualiserFilters)) ||
                        (transaction.PathSectionType == PresetUISection.Dynamics1 && kvp.Key == PresetUISection.Dynamics1) ||
                        (transaction.PathSectionType == PresetUISection.Dynamics2 && kvp.Key == PresetUISection.Dynamics2))
                    {
                        var pathType = transaction.PresetRegularity;


                        // Sections unavailable for the regularity on a whole-path save are skipped
                        // rather than failing the save.
                        if ((transaction.PathSectionType == PresetUISection.WholePath) &&
                            !PresetUISectionDisplayUtils.IsPresetFilterAvailableForRegularity(pathType, kvp.Key))
                        {
                            uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                                $"SaveSnapshotData ignoring section {kvp.Key} for regularity {pathType}");
                            continue;
                        }

                        // Slave or non-automatable regularities abort the whole save with an
                        // exception. Files already written for earlier sections in this loop stay
                        // in dst.
                        if (pathType.IsSlaveRegularity())
                        {
                            uriInitialized.TraceEvent(TraceEventType.Error, 0, "SaveSnapshotData called with slave regularity {0}",
                                                pathType);
                            throw new ApplicationException("Cannot save preset for spilled Path leg");
                        }

                        if (!pathType.AutomationFilterable())
                        {
                            uriInitialized.TraceEvent(TraceEventType.Error, 0,
                                                "SaveSnapshotData called with non-automatable regularity {0}", pathType);
                            throw new ApplicationException("Cannot save preset for this Path type");
                        }

                        // Each section gets its own partial snapshot limited to that section's
                        // automation sections, taken for the command's path. The out count is
                        // overwritten on every iteration.
                        Snapshot s = Singleton<CueManager>.Instance.TakeNewDowngradedVersionedPartialSnapshot(out savedConnections,
                            pathType, transaction.PresetRegular, kvp.Key.GetAutoSections());

                        // Builds the per-section file name from the constants, so each section
                        // lands in its own file in dst.
                        string filenameAlne = PresetCategory + kvp.Key.GetFileExtension() + SnapshotExtension;
                        ReduceProcess(Path.Combine(dst, filenameAlne), s);

                        sectionSaved = true;
                    }
                }
            }
            // False tells the caller that nothing was saved, for example when every enabled filter
            // is outside the command's section.
            return sectionSaved;
        }

        /// <summary>
        /// Recalls a preset from dst. With DeployCommand above 2, it first handles a requested
        /// dynamics cross-load, then recalls every enabled, matching and compatible section from
        /// its own file. Otherwise it picks exactly one file: whole path, equaliser, or the single
        /// listed section. It throws on missing or unusable metadata and returns early on cases it
        /// cannot load.
        /// </summary>
        protected override void DisconnectFunction(string dst, PresetCommandArg transaction, PresetMetadata presetMetadata,
            PresetTypeMetadata presetTypeMetadata, int? savedConnections)
        {
            // Diagnostic dump only; it has no effect on what is loaded.
            if (uriInitialized.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                    "LoadCheckAndFireSnapshotData: Command Data:");
                transaction.Show("    ");

                uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                    "LoadCheckAndFireSnapshotData: Preset MetaData:");
                presetMetadata.Show("    ");

                uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                    "LoadCheckAndFireSnapshotData: Preset Type MetaData:");
                if (presetTypeMetadata != null)
                {
                    presetTypeMetadata.Show("    ");
                }
                else
                {
                    uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                        "    No Preset Type Metadata.");

                }
            }

            PathPresetMetadata pathPresetMetadata;
            // Only PathPresetMetadata is accepted, so the null returned by EditSymbol for 1.0 to
            // 1.2 data ends here with an exception.
            if (!(presetTypeMetadata is PathPresetMetadata) ||
                (pathPresetMetadata = (PathPresetMetadata) presetTypeMetadata) == null)
            {
                throw new InvalidDataException("Cannot load preset - no preset type metadata or not PathPresetMetadata");
            }


            // Minor version 3 and above stores one file per section, so sections can be recalled
            // individually.
            if (pathPresetMetadata.DeployCommand > 2)
            {
                // with a version 3, we have capablilities of recall individual sections
                if (Options.Options.IsBroadcastFamily && transaction.TransformPreset)
                {
                    // Cross-load runs only when the broadcast option is on and the command asks
                    // for a transform. The main loop below then skips both dynamics sections so
                    // they are not loaded twice.
                    uriInitialized.TraceEvent(TraceEventType.Information, 0,
                                            "LoadCheckAndFireSnapshotData: Transform of snapshot requested");

                    // transform!
                    var transformToType = transaction.PathSectionType;
                    // From and to start equal. They differ only for the dynamics cases below, and
                    // GetRequiredTransformer returns null for an equal pair, which the null check
                    // further down treats as fatal.
                    var transformFromType = transformToType;
                    // Cleared when the target's recall filter is off or the source and target
                    // regularities are incompatible. Cross-load is then skipped, but the section
                    // loop still runs.
                    bool xLoaddynamicsPermitted = true;
                    // For a whole-path command, exactly one dynamics section must be saved. The
                    // saved one becomes the source and the other the target; both or neither
                    // throws.
                    if (transformToType == PresetUISection.WholePath)
                    {
                        // do pseudo transform
                        if (pathPresetMetadata.SavedPresetUISectionStrList.Contains(PresetUISection.Dynamics1.ToString()))
                        {
                            // we save the IntraPath dyns, we keep the stored PresetUISection as the transform from and FB as the to
                            if (pathPresetMetadata.SavedPresetUISectionStrList.Contains(PresetUISection.Dynamics2.ToString()))
                            {
                                // if we have both throw up
                                throw new InvalidDataException(
                                    "Cannot load preset - cross load dynamics requested but both dynamic sections are available");
                            }
                            // Example: a preset holding only Dynamics1, loaded as a whole path, is
                            // read from the Dynamics1 file and transformed into Dynamics2.
                            transformFromType = PresetUISection.Dynamics1;
                            transformToType = PresetUISection.Dynamics2;
                        }
                        else if (pathPresetMetadata.SavedPresetUISectionStrList.Contains(PresetUISection.Dynamics2.ToString()))
                        {
                            // if we have both throw up
                            if (pathPresetMetadata.SavedPresetUISectionStrList.Contains(PresetUISection.Dynamics1.ToString()))
                            {
                                throw new InvalidDataException(
                                    "Cannot load preset - cross load dynamics requested but both dynamic sections are available");
                            }
                            transformFromType = PresetUISection.Dynamics2;
                            transformToType = PresetUISection.Dynamics1;
                        }
                        else
                        {
                            throw new InvalidDataException(
                                "Cannot load preset - cross load dynamics requested but no dynamic sections available");
                        }

                        AssignerRegularity sourcePathRegularity;
                        // If the stored regularity string does not parse, the compatibility check
                        // is skipped and cross-load stays permitted.
                        if (Enum.TryParse(pathPresetMetadata.PathRegularityStr, out sourcePathRegularity))
                        {
                            uriInitialized.TraceEvent(TraceEventType.Information, 0,
                                $"LoadCheckAndFireSnapshotData: Checking regularity for: {transformToType}, source: {sourcePathRegularity}, target {transaction.PresetRegularity}");
                            if (!PresetUISectionDisplayUtils.PresetSectionIsCompatible(
                                    transformToType,
                                    sourcePathRegularity,
                                    transaction.PresetRegularity))
                            {
                                uriInitialized.TraceEvent(TraceEventType.Warning, 0,
                                    $"LoadCheckAndFireSnapshotData: Regularity for: {transformToType}, source: {sourcePathRegularity}, target {transaction.PresetRegularity} are incompatible");
                                xLoaddynamicsPermitted = false;
                            }
                        }
                    }
                    else if (transformToType == PresetUISection.Dynamics1)
                    {
                        // A Dynamics1 or Dynamics2 target takes its data from the other dynamics
                        // section.
                        transformFromType = PresetUISection.Dynamics2;
                    }
                    else if (transformToType == PresetUISection.Dynamics2)
                    {
                        transformFromType = PresetUISection.Dynamics1;
                    }

                    // The target section's recall filter must be enabled; the lookup requires the
                    // key to exist in the recall filters.
                    if (!_loadFilters[transformToType])
                    {
                        uriInitialized.TraceEvent(TraceEventType.Information, 0,
                            $"LoadCheckAndFireSnapshotData: Cross load of preset UI section \"{transformFromType}\" requested but recall filter for target \"{transformToType}\" is not set to recall");
                        xLoaddynamicsPermitted = false;
                    }
                    if (xLoaddynamicsPermitted)
                    {
                        // The first argument is used as the registry's source key, so this finds
                        // the transformer registered from transformFromType to transformToType.
                        var tfr = GetRequiredTransformer(transformFromType, transformToType);
                        if (tfr == null)
                        {
                            // This is serious error
                            throw new InvalidDataException(string.Format("Cannot load preset - no transformer to transform {0} to {1}.",
                                transformFromType, transformToType));
                        }

                        // The file read is the source section's file; the transformer reshapes its
                        // snapshot into the target section before it is fired.
                        string filenameAlne = PresetCategory + transformFromType.GetFileExtension() + SnapshotExtension;
                        AutoSection[] sections = transformFromType.GetAutoSections();

                        PerformLoadCheckAndFireSnapshot(Path.Combine(dst, filenameAlne), sections, transaction, presetMetadata.AutomationVersion, savedConnections, tfr, pathPresetMetadata.PathRegularityStr);

                        uriInitialized.TraceEvent(TraceEventType.Information, 0,
                            $"LoadCheckAndFireSnapshotData: Recall of section: {transformFromType} transformed to: {transformToType}, successful");
                    }
                }

                // recall every valid section
                foreach (KeyValuePair<PresetUISection, bool> kvp in _loadFilters)
                {
                    // While transforming on broadcast, both dynamics sections were already handled
                    // by the cross-load above and are excluded here.
                    if (Options.Options.IsBroadcastFamily && transaction.TransformPreset &&
                        (kvp.Key == PresetUISection.Dynamics1 || kvp.Key == PresetUISection.Dynamics2))
                    {
                        continue;
                    }

                    // Disabled recall filters are never loaded, even if the preset contains that
                    // section.
                    if (!kvp.Value)
                    {
                        continue;
                    }

                    // these are the sections that might be on the bookmark
                    // not necessarily that they're the ones we're expecting though with a patch
                    // load
                    if ((kvp.Key == transaction.PathSectionType) || (transaction.PathSectionType == PresetUISection.WholePath) ||
                        (transaction.PathSectionType == PresetUISection.Equaliser && (kvp.Key == PresetUISection.EqualiserBands || kvp.Key == PresetUISection.EqualiserFilters)) ||
                        (transaction.PathSectionType == PresetUISection.Dynamics1 && kvp.Key == PresetUISection.Dynamics1) ||
                        (transaction.PathSectionType == PresetUISection.Dynamics2 && kvp.Key == PresetUISection.Dynamics2))
                    {
                        // For a whole-path recall, a section incompatible between the stored and
                        // the target regularity is skipped. An unparsable stored regularity skips
                        // this check.
                        if (transaction.PathSectionType == PresetUISection.WholePath)
                        {
                            // this is a patch load of a Path
                            // check the section is allowed for this regularity
                            AssignerRegularity sourcePathRegularity;
                            if (Enum.TryParse(pathPresetMetadata.PathRegularityStr, out sourcePathRegularity))
                            {
                                uriInitialized.TraceEvent(TraceEventType.Information, 0,
                                    $"LoadCheckAndFireSnapshotData: Checking regularity for: {kvp.Key}, source: {sourcePathRegularity}, target {transaction.PresetRegularity}");
                                if (!PresetUISectionDisplayUtils.PresetSectionIsCompatible(
                                        kvp.Key,
                                        sourcePathRegularity,
                                        transaction.PresetRegularity))
                                {
                                    continue;
                                }
                            }
                        }

                        // The stored list holds section names from ToString, so the same form is
                        // used to test membership.
                        string systemName = kvp.Key.ToString();
                        // Copy of the key that GetRecallTransformer may rewrite by reference,
                        // changing which file is read.
                        var transformTo = kvp.Key;

                        uriInitialized.TraceEvent(TraceEventType.Information, 0,
                            $"LoadCheckAndFireSnapshotData: Recalling section: {transformTo}");

                        // this will be null if we're going to be not doing any transforming else we need this to be not null
                        XmlFileType tfr = null;

                        // Transformers are looked up only on broadcast and only for single-section
                        // commands, never for a whole-path load.
                        if (Options.Options.IsBroadcastFamily)
                        {
                            // we're not going to allow cross transform on the Path load thru a PresetElement
                            if (transaction.PathSectionType != PresetUISection.WholePath)
                            {
                                tfr = GetRecallTransformer(transaction, ref transformTo);
                            }
                        }

                        // A section absent from the preset is skipped, unless a transformer is
                        // present and the preset holds that transformer's source section.
                        if (!pathPresetMetadata.SavedPresetUISectionStrList.Contains(systemName))
                        {
                            // this only applies to broadcast with the WholePath patch load
                            if (tfr == null)
                            {
                                uriInitialized.TraceEvent(TraceEventType.Information, 0,
                                    "LoadCheckAndFireSnapshotData: Saved preset does not contain preset UI section \"" +
                                    systemName + "\"");
                                continue;
                            }

                            // The transformer's source section must be saved, or there is no data
                            // to transform.
                            if (!(pathPresetMetadata.SavedPresetUISectionStrList.Contains(tfr.TransformFrom.ToString())))
                            {
                                uriInitialized.TraceEvent(TraceEventType.Information, 0,
                                    "LoadCheckAndFireSnapshotData: Recall of preset UI section \"" +
                                    $"{systemName}\" is disallowed due to transform request");
                                continue;
                            }
                        }

                        // The file name uses the possibly rewritten transformTo, not the filter
                        // key.
                        string filenameAlne = PresetCategory + transformTo.GetFileExtension() + SnapshotExtension;
                        AutoSection[] sections = transformTo.GetAutoSections();

                        PerformLoadCheckAndFireSnapshot(Path.Combine(dst, filenameAlne), sections, transaction,
                            presetMetadata.AutomationVersion, savedConnections, tfr,
                            pathPresetMetadata.PathRegularityStr);

                        // The success message names the filter key and the transformer's target
                        // when a transform ran.
                        uriInitialized.TraceEvent(TraceEventType.Information, 0, 
                            tfr == null?
                            $"LoadCheckAndFireSnapshotData: Recall of section: {transformTo}, successful" :
                            $"LoadCheckAndFireSnapshotData: Recall of section: {kvp.Key} transformed to: {tfr.TransformTo}, successful");
                    }
                }
            }
            else // we're loading a preset with no sections saved, but with only a global filter for save. So this was a preset saved pre with v3
            {
                // load the old version of the preset.
                uriInitialized.TraceEvent(TraceEventType.Information, 0,
                                        "LoadCheckAndFireSnapshotData: Loading from upgraded preset");

                // Set in exactly one branch below; branches that cannot choose a file return
                // before they are used.
                string filenameAlne;
                AutoSection[] sections;
                XmlFileType tfr = null;

                // Single-file choice in priority order: WholePath first, then Equaliser, otherwise
                // the lone listed section.
                if (pathPresetMetadata.SavedPresetUISectionStrList.Contains(PresetUISection.WholePath.ToString()))
                {
                    uriInitialized.TraceEvent(TraceEventType.Information, 0,
                        "LoadCheckAndFireSnapshotData: Loading WholePath preset");

                    // A whole-path preset is read from one file holding all of the whole path's
                    // automation sections.
                    filenameAlne = PresetCategory + PresetUISection.WholePath.GetFileExtension() + SnapshotExtension;
                    sections = PresetUISection.WholePath.GetAutoSections();
                }
                else if (pathPresetMetadata.SavedPresetUISectionStrList.Contains(PresetUISection.Equaliser.ToString()))
                {
                    uriInitialized.TraceEvent(TraceEventType.Information, 0,
                        "LoadCheckAndFireSnapshotData: Loading preset with more than 1 section: " +
                        string.Join(",", pathPresetMetadata.SavedPresetUISectionStrList));
                    // A preset listing Equaliser is read from the Equaliser file, even when more
                    // sections are listed.
                    filenameAlne = PresetCategory + PresetUISection.Equaliser.GetFileExtension() + SnapshotExtension;
                    sections = PresetUISection.Equaliser.GetAutoSections();
                }
                else
                {
                    // More than one section without WholePath or Equaliser cannot be mapped to one
                    // file, so the load stops with a warning instead of throwing.
                    if (pathPresetMetadata.SavedPresetUISectionStrList.Count > 1)
                    {
                        // impossible - corrupt file... new code refuses to save such things!
                        uriInitialized.TraceEvent(TraceEventType.Warning, 0,
                                            "LoadCheckAndFireSnapshotData: Unable to load multi section preset");
                        return;
                    }

                    // Here the list is expected to hold exactly one name.
                    string singleSection = pathPresetMetadata.SavedPresetUISectionStrList[0];

                    uriInitialized.TraceEvent(TraceEventType.Information, 0,
                        $"LoadCheckAndFireSnapshotData: Loading single section preset: {singleSection}");

                    PresetUISection toSection;
                    // An unknown section name ends the load with a warning rather than an
                    // exception.
                    if (Enum.TryParse(singleSection, out toSection))
                    {
                        if (Options.Options.IsBroadcastFamily)
                        {
                            // On broadcast, the recall transformer may swap toSection to the other
                            // dynamics section, so the file read and the section applied can
                            // differ.
                            tfr = GetRecallTransformer(transaction, ref toSection);

                            // A requested transform that yields no transformer ends the load;
                            // without a request, tfr stays null and the section loads as is.
                            if (transaction.TransformPreset && tfr == null)
                            {
                                uriInitialized.TraceEvent(TraceEventType.Information, 0,
                                    $"LoadCheckAndFireSnapshotData: Cross load of preset UI section \"{singleSection}\" requested but recall filter for target is not set to recall");
                                return;
                            }
                        }

                        // Builds the file name from the section chosen above.
                        filenameAlne = PresetCategory + toSection.GetFileExtension() + SnapshotExtension;
                        sections = toSection.GetAutoSections();
                    }
                    else
                    {
                        uriInitialized.TraceEvent(TraceEventType.Warning, 0,
                            $"LoadCheckAndFireSnapshotData: Unable to load single section preset - {singleSection}");
                        return;
                    }
                }
                
                uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                    "LoadCheckAndFireSnapshotData: Performing load from - " + filenameAlne + " ");

                // Same final step as the sectioned path; tfr is non-null only from the broadcast
                // branch above.
                PerformLoadCheckAndFireSnapshot(Path.Combine(dst, filenameAlne), sections, transaction, presetMetadata.AutomationVersion, savedConnections, tfr, pathPresetMetadata.PathRegularityStr);

                uriInitialized.TraceEvent(TraceEventType.Information, 0,
                    tfr == null?
                    $"LoadCheckAndFireSnapshotData: Recall of upgraded preset successful" :
                    $"LoadCheckAndFireSnapshotData: Recall of upgraded preset with transform successful");
            }
        }

        /// <summary>
        /// This will say whether a transformation is required from the recalled PresetUISection to the stored one
        /// It will perform simple mappings as required to match the save preset one
        /// </summary>
        /// <param name="transformTo">this is the recalled Preset UI section that may get transfromed</param>
        XmlFileType GetRecallTransformer(PresetCommandArg transaction, ref PresetUISection transformTo)
        {
            // Without a transform request, no transformer is returned and transformTo is left
            // unchanged.
            if (!transaction.TransformPreset)
            {
                // we only return a transformer when we've been asked to transfrom
                return null;
            }

            uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                $"PathElementPresetTransformer: Transform from is currently : {transformTo}");

            // Starts from the command's section. Only dynamics targets are remapped below; any
            // other target keeps this pair.
            var transformFrom = transaction.PathSectionType;

            if (transformTo == PresetUISection.Dynamics1 ||
                transformTo == PresetUISection.Dynamics2)
            {
                // Whole-path command: the source is the opposite dynamics section, and its recall
                // filter must be enabled or no transformer is used.
                if (transformFrom == PresetUISection.WholePath)
                {
                    // we need to specify the Dynamics IntraPath recall, we can use the same WholePath metadata as the source
                    transformFrom = transformTo == PresetUISection.Dynamics1
                        ? PresetUISection.Dynamics2
                        : PresetUISection.Dynamics1;

                    if (!_loadFilters[transformFrom])
                    {
                        return null;
                    }
                }
                else if (transformFrom == PresetUISection.Dynamics1)
                {
                    // A single-dynamics command reads the other dynamics section. Example: command
                    // Dynamics1 with transformTo Dynamics1 becomes file Dynamics2 transformed into
                    // Dynamics1.
                    transformTo = PresetUISection.Dynamics2;
                }
                else if (transformFrom == PresetUISection.Dynamics2)
                {
                    transformTo = PresetUISection.Dynamics1;
                }
            }

            // transformTo is passed first, so it acts as the registry's source key and the
            // command-side section as the target.
            return GetRequiredTransformer(transformTo, transformFrom);
        }

        /// <summary>
        /// Returns null when both sections are equal, meaning no transform is needed. Otherwise it
        /// returns the transformer registered with the first argument as source and the second as
        /// target, or throws if none is registered.
        /// </summary>
        XmlFileType GetRequiredTransformer(PresetUISection transformTo, PresetUISection transformFrom)
        {
            XmlFileType tfr = null;

            // this figures out what transform, if any is needed 
            if (transformTo != transformFrom)
            {
                // The trace prints the first argument as the source, matching how the lookup below
                // uses it.
                uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                    $"PathElementPresetTransformer: NEED to transform from {transformTo} to {transformFrom}... looking for transformer");

                tfr = GetTransformer(transformTo, transformFrom);

                // A differing pair with no registered transformer aborts the load rather than
                // falling back to an untransformed recall.
                if (tfr == null)
                {
                    throw new InvalidDataException("Cannot load preset - no transformer.");
                }
            }
            return tfr;
        }

        /// <summary>
        /// Takes both filter dictionaries from a filter event by reference. Any other argument type
        /// is traced as an error and the current filters are kept.
        /// </summary>
        public override void ToggleDirectory(ValueEventArgs args)
        {
            if (args is PresetPathFiltersValueEventArgs filters)
            {
                _saveFilters = filters.PresetPathStoreFilters;
                _loadFilters = filters.PresetPathRecallFilters;
            }
            else
            {
                uriInitialized.TraceEvent(TraceEventType.Error, 0,
                                    "UpdatePresetFilters: Invalid filter event arguments received");
            }
        }

        /// <summary>
        /// Primes the cached metadata: if dir exists as a file, DeploySymbol runs and the metadata
        /// is read from leaf; otherwise the cache is cleared. SearchVector later merges into
        /// whatever this leaves.
        /// </summary>
        protected override void AddTemplate(string dir, string leaf)
        {
            // if the file exists, set it, else null it
            if (File.Exists(dir))
            {
                DeploySymbol(dir, leaf);

                string presetTypeMetadataFile = Path.Combine(leaf, nameToken);
                // The result may be null if the metadata file cannot be read, which makes
                // SearchVector start fresh.
                _pathPresetMetadata = BatchBuildGroup<PathPresetMetadata>(presetTypeMetadataFile);
            }
            else
            {
                // Clearing the cache means the next SearchVector builds new metadata rather than
                // merging with stale data.
                _pathPresetMetadata = null;
            }
        }

        /// <summary>
        /// Loads one section snapshot file, upgrades it from the saved automation version, applies
        /// tfr if given, and fires it once for the loaded path and once for each related path. Each
        /// firing is preceded by reconnecting the same snapshot object to that path.
        /// </summary>
        void PerformLoadCheckAndFireSnapshot(string snapshotPath, AutoSection[] sections, PresetCommandArg transaction, int savedAutomationVersion, int? savedConnections, XmlFileType tfr, string stringRegularity)
        {
            uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                $"PerformLoadCheckAndFireSnapshot: Snapshot path: {snapshotPath}, sections: {string.Join(",", sections)}");

            Snapshot snapshot =
                BatchBuildGroup<Snapshot>(snapshotPath);

            // A missing or unreadable snapshot file stops the whole recall with an exception, so
            // later sections in the caller's loop are not loaded.
            if (snapshot == null)
            {
                throw new InvalidDataException("Cannot load preset - incomplete data.");
            }

            // The upgrade runs before the transform, so transformers always see current-version
            // data.
            Singleton<CueManager>.Instance.UpgradeVersionedPartialSnapshot(savedAutomationVersion, snapshot, sections);

            if (uriInitialized.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                    "PerformLoadCheckAndFireSnapshot: Snapshot before transforming:");
                snapshot.ShowMementos("    ");
            }

            // The transform changes the snapshot in place, before any reconnection.
            if (tfr != null)
            {
                uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                    "PerformLoadCheckAndFireSnapshot: Now Transforming...");

                // Transform from the old section to the new section
                tfr.Transform(snapshot);

                if (uriInitialized.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                        "PerformLoadCheckAndFireSnapshot: Snapshot after transforming:");
                    snapshot.ShowMementos("    ");
                }
            }

            // All these references in the Snapshot should refer to the saved path, even if offline.
            var loadedPath = DiskLoader.IncreaseProject.FindPath(transaction.PresetRegularity, transaction.PresetRegular);

            // Related paths come from every SplitStub entry's CopyCondition for the loaded path;
            // Distinct removes repeats among them.
            IEnumerable<PRIRORA.AudioServer.PathLib.Path> allPaths = Singleton<ConditionStream>.Instance.SplitStub.SelectMany(s => s.CopyCondition(savedConnections, loadedPath)).Distinct();

            // The loaded path comes first, so it is fired before any related path.
            IEnumerable<PRIRORA.AudioServer.PathLib.Path> destinations = new[] { loadedPath }.Concat(allPaths);

            // A failed parse is only traced. srcRegularity then holds the enum's default value and
            // is still compared below.
            if (!Enum.TryParse(stringRegularity, out AssignerRegularity srcRegularity))
            {
                uriInitialized.TraceEvent(TraceEventType.Information, 0, $"PerformLoadCheckAndFireSnapshot: Unable to determine regularity of preset being loaded. Stored value was {stringRegularity}");
            }

            foreach (var path in destinations)
            {
                // When regularities match, the reconnect passes true. Otherwise it passes false,
                // which the trace describes as suppressing snapshot errors for differing path
                // types.
                if (srcRegularity == path.Regularity)
                {
                    snapshot.AllReconnectToThis(path.Regular, path.Regularity, true);
                }
                else
                {
                    uriInitialized.TraceEvent(TraceEventType.Information, 0, $"PerformLoadCheckAndFireSnapshot: suppressing snapshot errors because of different path types: Source {srcRegularity}, Destination {path.Regularity} ");

                    snapshot.AllReconnectToThis(path.Regular, path.Regularity, false);
                }

                if (uriInitialized.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    uriInitialized.TraceEvent(TraceEventType.Verbose, 0,
                        "PerformLoadCheckAndFireSnapshot: Snapshot after reconnecting to {0} {1}:",
                        path.Regularity, path.Regular);
                    snapshot.ShowMementos("    ");
                }

                // Fired once per destination, after reconnecting to that destination, so the order
                // of destinations is the order of firing.
                Singleton<CueManager>.Instance.FirePartialSnapshot(snapshot);
            }
        }

    }
}
