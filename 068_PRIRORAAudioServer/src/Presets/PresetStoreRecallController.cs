/*
 * Turns the automation state of a formatted path into a FormattedPathPresetMemento and fires such
 * a memento back onto paths. StorePreset expands the given path into its component paths and takes
 * one versioned partial snapshot per component, limited to the requested auto sections.
 * RecallPreset validates its inputs, upgrades the stored snapshots, adds linked paths to the
 * targets and recalls to each component of each target. One lock serializes store and recall, and
 * the public calls report failure by tracing and returning false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Presets
{
    /// <summary>
    ///     Handles the main logic of the preset engine:
    ///     - Handles logic of storing and recalling formatted-path settings to cue-snapshots and paths.
    /// </summary>
    public class PresetStoreRecallController
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("PresetStoreRecallController", SourceLevels.Information);

        private readonly SiblingFormattedPathPresetUtils m_formattedPathPresetUtils;
        /// <summary>
        /// May be null; recall then targets only the paths given in the parameters.
        /// </summary>
        private readonly IFindsLinkedPaths m_linkedPathFinder;
        /// <summary>
        /// RecallPresetMementoToSinglePath takes this lock again while RecallPreset already holds
        /// it, which works because a Monitor lock can be re-entered by the same thread.
        /// </summary>
        private readonly object m_lock = new object();

        public PresetStoreRecallController(IStoresPaths pathStore, IFindsLinkedPaths linkedPathFinder)
        {
            m_formattedPathPresetUtils = new SiblingFormattedPathPresetUtils(pathStore);
            m_linkedPathFinder = linkedPathFinder;
        }

        /// <summary>
        ///     Stores the automation states of this instance of path's regular-components / base paths to
        ///     a FormattedPathPresetMemento as a collection of PathPresetMemento
        ///     This particular instance of formatted-path is stored to preset memento
        ///     independent of the base-path and other regulars
        /// </summary>
        /// <param name="storeParams">parameters for the desired path automation settings to store into an automation memento</param>
        /// <param name="memento"> returned non-null memento upon success; null on failure</param>
        /// <returns> returns success status of storing an automation memento that can be recalled later.</returns>
        public bool StorePreset(StoreParameters storeParams, out FormattedPathPresetMemento memento)
        {
            var success = false;

            try
            {
                lock (m_lock)
                {
                    // An empty auto section list fails the store before any path lookup or
                    // snapshot is taken.
                    if (storeParams.AutoSections.Count == 0)
                    {
                        s_trace.TraceEvent(TraceEventType.Error,
                            $"StorePreset failed: no valid AutoSections for {storeParams.Path}");
                        memento = null;
                        return false;
                    }

                    var listMementos = new List<PathPresetMemento>();
                    var autoSectionsArray = storeParams.AutoSections.ToArray();
                    // PathFormatId and PathImplementsEntireFormat from this lookup are copied into
                    // the memento so that recall can compare layouts.
                    var pathData = m_formattedPathPresetUtils.GetFormattedPaths(storeParams.Path);

                    foreach (var path in pathData.Paths)
                    {
                        // Each snapshot comes back with the automation version it was written in,
                        // and storing that version lets RecallPreset upgrade the snapshot before
                        // firing it.
                        var memSnap = CueManager.TheCueManager
                            .TakeNewDowngradedVersionedPartialSnapshot(out var version,
                                path.Regularity, path.Regular, autoSectionsArray);

                        listMementos.Add(new PathPresetMemento(path, memSnap, version));
                    }

                    // An empty path list produces no mementos, and the FormattedPathPresetMemento
                    // constructor asserts a non-empty list, so this branch returns failure instead
                    // of building one.
                    if (listMementos.Count == 0)
                    {
                        s_trace.TraceEvent(TraceEventType.Error,
                            $"StorePreset failed to create at least one memento from {storeParams.Path}");
                        memento = null;
                    }
                    else
                    {
                        memento = new FormattedPathPresetMemento(
                            Guid.NewGuid(),
                            listMementos,
                            autoSectionsArray.Select(s => s.ToString()).ToList(),
                            pathData.PathFormatId,
                            pathData.PathImplementsEntireFormat);

                        s_trace.TraceEvent(TraceEventType.Verbose, $"StorePreset created data from {storeParams} ");

                        success = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during the lookup or snapshot taking is traced and becomes a null
                // memento with a false result.
                s_trace.TraceEvent(TraceEventType.Error,
                    $"StorePreset failed to store from {storeParams.Path} with " + e);
                memento = null;
            }

            return success;
        }

        /// <summary>
        ///     Recalls a formatted-path's automation settings using a given PresetMemento to the given paths
        ///     and the paths linked to them.
        /// </summary>
        /// <param name="recallParams">the recall parameters to use, including processing sections to use and paths to consider</param>
        /// <param name="memento">the memento to recall from</param>
        public bool RecallPreset(RecallParameters recallParams, FormattedPathPresetMemento memento)
        {
            try
            {
                lock (m_lock)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose,
                        $"RecallPreset: fire memento to {recallParams} ");

                    // The checks run in this order, and each returns false before anything is
                    // fired: memento validity, duplicate target paths, then an empty processing
                    // section list.
                    if (!FormattedPathPresetMemento.HasValidMementoList(memento))
                    {
                        s_trace.TraceEvent(TraceEventType.Error, $"RecallPreset: Invalid memento.");
                        return false;
                    }

                    // Distinct uses default equality, so a path listed twice makes the counts
                    // differ; for example, three entries with one repeated give 2 against 3.
                    if (recallParams.Paths.Distinct().Count() != recallParams.Paths.Count)
                    {
                        s_trace.TraceEvent(TraceEventType.Error,
                            $"RecallPreset: Can't recall to duplicate paths!");
                        return false;
                    }

                    if (recallParams.ProcessingSections.Count == 0)
                    {
                        s_trace.TraceEvent(TraceEventType.Error,
                            $"RecallPreset: No processing sections defined!");
                        return false;
                    }

                    // The recalled auto sections come from the requested processing sections, not
                    // from the names stored in the memento.
                    var autoSections = PresetSectionUtils.GetAutoSections(recallParams.ProcessingSections);

                    // Each stored snapshot is upgraded from its recorded version once, before any
                    // target is recalled, rather than once per target.
                    foreach (var pathPresetMemento in memento.Mementos)
                        CueManager.TheCueManager.UpgradeVersionedPartialSnapshot(
                            pathPresetMemento.AutomationVersion,
                            pathPresetMemento.MementoSnapshot,
                            autoSections.ToArray());

                    // With a finder, the targets become the concatenated GetLinkedPaths results
                    // for each given path, requested with the concatenation flag set. Without a
                    // finder, the given list is used unchanged.
                    var paths = FindAndAddLinkedPaths(
                        recallParams.Paths,
                        recallParams.ProcessingSections,
                        recallParams.InputOriginId);

                    foreach (var regularAndRegularity in paths)
                    {
                        // Each target gets a filter for its own regularity that is set to process
                        // only the listed auto sections.
                        var recallFilter = PerSceneFilter.ConfigureNew(
                            regularAndRegularity.Regularity,
                            null, autoSections, FilterSetMode.OnlyProcessListed);

                        // The first target that fails ends the recall with false, and targets
                        // recalled before it keep their new settings.
                        if (!RecallMementoToFormattedPath(memento, regularAndRegularity, recallFilter))
                        {
                            s_trace.TraceEvent(TraceEventType.Error,
                                $"RecallPreset: Failed to recall to {regularAndRegularity}");
                            return false;
                        }
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, "RecallPreset failed with " + e);
                return false;
            }
        }

        /// <summary>
        /// Returns a new list when a finder exists and the caller's own list otherwise. The
        /// per-path results are appended in input order, with no merging across paths.
        /// </summary>
        private IReadOnlyList<RegularAndRegularity> FindAndAddLinkedPaths(
            IReadOnlyList<RegularAndRegularity> paths,
            IReadOnlyList<ProcessingSection> processingSections,
            int? recallParamsInputOriginId)
        {
            if (m_linkedPathFinder != null)
            {
                var pathsList = new List<RegularAndRegularity>();

                foreach (var path in paths)
                    pathsList.AddRange(m_linkedPathFinder.GetLinkedPaths(path, processingSections, true,
                        recallParamsInputOriginId));

                return pathsList;
            }

            return paths;
        }

        private bool RecallMementoToFormattedPath(
            FormattedPathPresetMemento formattedPathMemento,
            RegularAndRegularity recallPath,
            PerSceneFilter recallFilter)
        {
            // The target is expanded the same way as in StorePreset, so its component paths can be
            // paired with the stored mementos.
            var targetPath = m_formattedPathPresetUtils.GetFormattedPaths(recallPath);
            var formattedPathCount = targetPath.Paths.Count;
            // A target with no component paths fails the whole recall.
            if (formattedPathCount == 0)
            {
                s_trace.TraceEvent(TraceEventType.Error,
                    $"RecallMementoToFormattedPath: Failed to recall. Zero length formatted destination path count.");
                return false;
            }

            // True means the layouts differ: they are neither both entire-format nor both partial
            // with an equal FormatId. In that case Mementos[0] is fired to every target component;
            // otherwise component i receives Mementos[i]. For example, a 2-component memento
            // recalled to the same format pairs 0 with 0 and 1 with 1. Recalled to a 3-component
            // path of another format, it fires the first memento three times.
            var recallMemento =
                !((targetPath.PathImplementsEntireFormat && formattedPathMemento.PathImplementsEntireFormat) ||
                (!targetPath.PathImplementsEntireFormat &&
                 !formattedPathMemento.PathImplementsEntireFormat &&
                 targetPath.PathFormatId.Equals(formattedPathMemento.FormatIdData)));

            // In the matching case, the target's component count drives the index into Mementos,
            // so the memento must hold at least that many entries.
            for (var pathIndex = 0; pathIndex < formattedPathCount; pathIndex++)
                if (!RecallPresetMementoToSinglePath(
                    targetPath.Paths[pathIndex],
                    recallMemento
                        ? formattedPathMemento.Mementos[0]
                        : formattedPathMemento.Mementos[pathIndex],
                    recallFilter))
                {
                    s_trace.TraceEvent(TraceEventType.Error,
                        $"RecallMementoToFormattedPath: failed to recall the preset data to {targetPath.Paths[pathIndex]}");
                    return false;
                }

            return true;
        }

        private bool RecallPresetMementoToSinglePath(
            RegularAndRegularity recallPath,
            PathPresetMemento memento,
            ISnapshotFilter recallFilter)
        {
            try
            {
                lock (m_lock)
                {
                    var applySourceSettingPropagation =
                        memento.PathRegularAndRegularity.Regularity != recallPath.Regularity &&
                        s_trace.Switch.ShouldTrace(TraceEventType.Verbose);

                    // The snapshot is reconnected to recallPath before it is fired. Because
                    // Mementos[0] can be fired to several targets, each call reconnects the same
                    // snapshot again.
                    memento.MementoSnapshot.AllReconnectToThis(
                        recallPath.Regular,
                        recallPath.Regularity,
                        applySourceSettingPropagation);

                    CueManager.TheCueManager.FirePartialSnapshot(memento.MementoSnapshot, recallFilter);

                    if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0,
                            "RecallPresetMementoToPath: Snapshot after reconnecting to {0} {1}:",
                            recallPath.Regularity, recallPath.Regular);
                        memento.MementoSnapshot.ShowMementos("    ");
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                // Exceptions are caught here, so the caller sees false and stops at this
                // component.
                s_trace.TraceEvent(TraceEventType.Error,
                    $"RecallPresetMementoToPath failed to recall to {recallPath} with " + e);
                return false;
            }
        }
    }
}
