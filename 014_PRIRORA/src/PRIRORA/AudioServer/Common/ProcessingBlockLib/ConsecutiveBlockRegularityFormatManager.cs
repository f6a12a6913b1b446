/*
 * Keeps one list of format IDs, indexed by regular, for all the paths of one regularity, stores it
 * in a console-level generic function, and pushes its entries to per-path processing blocks.
 * Blocks register themselves by regular. SetPathFormat edits the list so that a multi-component
 * format claims the paths after it (set to null) and displaced paths fall back to Mono, then hands
 * the new list to the function. The function's RestrictValue checks an incoming list with
 * CheckFormatIdListValid, and its UpdateHardware calls ApplyChangedFormats, which calls
 * ApplyFormatToPath only on blocks whose entry differs from the last applied list. ApplyFormat
 * pushes a single path on demand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Owns the format list for one regularity. Both arrays are sized Max+1 so that a regular
    /// indexes them directly, which leaves the slots below Min as unused placeholders.
    /// </summary>
    public class ConsecutiveBlockRegularityFormatManager
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource(
                "ConsecutiveBlockRegularityFormatManager");

        private static readonly FormatId s_monoFormatId = StandardFormats.MonoFormat.GetFormatId();
        private static readonly FormatId s_stereoFormatId = StandardFormats.StereoFormat.GetFormatId();

        /// <summary>
        /// Filled by RegisterFormatProcessingBlock. A slot stays null until its block registers,
        /// and applying a format to an empty slot only traces an error.
        /// </summary>
        [CanBeNull] private readonly ConsecutiveBlockPathFormatProcessingBlock[] m_formatProcessingBlocks;
        /// <summary>
        /// When set, multi-component formats may only begin on odd regulars, and SetPathFormat
        /// refuses any format on an even regular.
        /// </summary>
        private readonly bool m_formatsStartOnOddPaths;
        private readonly AssignerRegularity m_regularity;
        private readonly ConsecutiveBlockRegularityFormatsFunction m_regularityFormatsFunction;
        /// <summary>
        /// When set, formats with more than two components are refused by SetPathFormat and turned
        /// into Mono by CheckFormatIdListValid.
        /// </summary>
        private readonly bool m_restrictToMaxStereo;
        /// <summary>
        /// The list last pushed to the blocks, used to skip unchanged entries. It is null until the
        /// first apply, so the first ApplyChangedFormats pushes every path.
        /// </summary>
        [CanBeNull] private IReadOnlyList<FormatId> m_lastFormatIdsApplied;

        internal ConsecutiveBlockRegularityFormatManager(
            AssignerRegularity regularity,
            bool defaultToStereo,
            bool formatsStartOnOddPaths,
            bool restrictToMaxStereo)
        {
            m_regularity = regularity;
            m_formatsStartOnOddPaths = formatsStartOnOddPaths;
            m_restrictToMaxStereo = restrictToMaxStereo;

            m_formatProcessingBlocks =
                new ConsecutiveBlockPathFormatProcessingBlock[
                    AssignerRegularityHelper.Max(regularity) + 1];

            // Starting list: with defaultToStereo off, every path is Mono. With it on, each odd
            // regular gets Stereo and each even one gets null as the second component of the
            // Stereo before it, so regulars 1..4 become Stereo, null, Stereo, null.
            var initializer = new FormatId[AssignerRegularityHelper.Max(regularity) + 1];
            foreach (var regular in AssignerRegularityHelper.AllRegulars(regularity))
            {
                if (!defaultToStereo)
                {
                    initializer[regular] = s_monoFormatId;
                }
                else if (regular % 2 == 1)
                {
                    initializer[regular] = s_stereoFormatId;
                }
                else
                {
                    initializer[regular] = null;
                }
            }

            // The whole list lives in one per-console function at regular 0 and index 0, named
            // after the regularity, so it is stored and restored as a single value. Passing this
            // lets the function call back here to validate and apply.
            m_regularityFormatsFunction = new ConsecutiveBlockRegularityFormatsFunction(
                "Formats" + regularity,
                AssignerRegularity.PerConsole,
                0,
                0,
                new FormatIdListValueEventArgs(initializer),
                this);
        }

        /// <summary>
        /// Indexed by the block's own Regular, so a second block with the same regular replaces the
        /// first. A regular above Max throws IndexOutOfRangeException.
        /// </summary>
        public void RegisterFormatProcessingBlock(ConsecutiveBlockPathFormatProcessingBlock formatProcessingBlock)
        {
            m_formatProcessingBlocks[formatProcessingBlock.Regular] = formatProcessingBlock;
        }

        public void ApplyChangedFormats(FormatChangeType formatChangeOrigin)
        {
            var formatIds = m_regularityFormatsFunction.CurrentFormatIdList.FormatIds;
            var lastFormatIds = m_lastFormatIdsApplied;

            // Apply any formats that weren't applied last time and remember which we have applied.
            foreach (var regular in AssignerRegularityHelper.AllRegulars(m_regularity))
            {
                var formatId = formatIds[regular];
                // A path is pushed when nothing has been applied yet or when its entry differs
                // from last time. The static Equals treats equal but distinct FormatId instances
                // as unchanged and compares null entries without throwing.
                if (lastFormatIds == null || !Equals(formatId, lastFormatIds[regular]))
                {
                    var formatProcessingBlock = m_formatProcessingBlocks[regular];
                    // A missing block is skipped, but the whole current list is still recorded
                    // below. That path is then not retried until its entry changes again or
                    // ApplyFormat targets it.
                    if (formatProcessingBlock == null)
                    {
                        s_trace.TraceEvent(TraceEventType.Error,
                            $"No format ProcessingBlock registered for {m_regularity}, {regular}");
                        continue;
                    }

                    formatProcessingBlock.ApplyFormatToPath(formatId, formatChangeOrigin);
                }
            }

            // Remember the current format IDs so that we only re-apply what changes.
            m_lastFormatIdsApplied = formatIds;
        }

        /// <summary>
        /// Pushes one path's current entry whether or not it changed, then records only that entry
        /// as applied, so a later ApplyChangedFormats does not push it again.
        /// </summary>
        public void ApplyFormat(int regular, FormatChangeType formatChangeOrigin)
        {
            if (AssignerRegularityHelper.IsRegularValid(m_regularity, regular))
            {
                var formatId = m_regularityFormatsFunction.CurrentFormatIdList.FormatIds[regular];

                var formatProcessingBlock = m_formatProcessingBlocks[regular];
                if (formatProcessingBlock == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error,
                        $"No format ProcessingBlock registered for {m_regularity}, {regular}");
                    return;
                }

                formatProcessingBlock.ApplyFormatToPath(formatId, formatChangeOrigin);

                // Copies the recorded list instead of editing it, because after
                // ApplyChangedFormats that record is the function's own current list. With no
                // record yet it starts from an all-null array, so other paths whose current entry
                // is null will count as already applied.
                var newLastApplied = (m_lastFormatIdsApplied == null
                                          ? null
                                          : m_lastFormatIdsApplied.ToArray())
                                     ?? new FormatId[AssignerRegularityHelper.Max(m_regularity) + 1];
                newLastApplied[regular] = formatId;
                m_lastFormatIdsApplied = newLastApplied;
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error,
                    $"ApplyFormat given invalid regular {regular} for regularity {m_regularity}");
            }
        }

        /// <summary>
        /// Changes one path's format. Returns true when the list already held that format or a new
        /// list was set, and false when the request is refused: a format wider than Stereo under
        /// the stereo restriction, an invalid regular, an even regular when formats start on odd
        /// paths, or too few following paths. Requires a non-null formatId.
        /// </summary>
        public bool SetPathFormat(int regular, FormatId formatId)
        {
            PriroraAssert.Assert(formatId != null);
            bool result = false;

            if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                s_trace.TraceEvent(TraceEventType.Verbose,
                    $"SetPathFormat called to set {m_regularity}, {regular} to {formatId}");
            }

            // We're not sure why this check exists, but it made sense when it applied to the MADI system
            // that preceded DK. It may need to (or even already could) be removed. We need a way to allow venues
            // to determine whether they can set formats above stereo on the MADI lines of a DK 128 although it will
            // probably always be the case that they should be using Bundling Blocks to preserve the formats they
            // once may have been turbo-routed.
            if (m_restrictToMaxStereo && formatId.NumComponents > 2)
            {
                s_trace.TraceEvent(TraceEventType.Warning,
                    $"SetPathFormat given format {formatId} for {m_regularity}, {regular} but formats bigger than Stereo are unsupported.");
            }
            else if (!AssignerRegularityHelper.IsRegularValid(m_regularity, regular))
            {
                s_trace.TraceEvent(TraceEventType.Information,
                    $"SetPathFormat given invalid regular {regular} for regularity {m_regularity}.");
            }
            else if (m_formatsStartOnOddPaths && regular % 2 == 0)
            {
                s_trace.TraceEvent(TraceEventType.Information,
                    $"SetPathFormat: Can't set format of odd-numbered Path {m_regularity}, {regular}");
            }
            else
            {
                // NoFormatId counts as a single path here, so it fits wherever the regular is
                // valid and only replaces its own slot. A Stereo at regular 7, for example, gives
                // formatEnd 8, which must not exceed Max.
                int normalisedNumComponents = formatId.Equals(FormatId.NoFormatId) ? 1 : formatId.NumComponents;
                int formatEnd = regular + normalisedNumComponents - 1;
                if (formatEnd > AssignerRegularityHelper.Max(m_regularity))
                {
                    s_trace.TraceEvent(TraceEventType.Warning,
                        $"SetPathFormat: Not enough subsequent Paths to format {m_regularity}, {regular} to {formatId}");
                }
                else
                {
                    var currentIds = m_regularityFormatsFunction.CurrentFormatIdList.FormatIds;
                    if (Equals(currentIds[regular], formatId))
                    {
                        if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                        {
                            s_trace.TraceEvent(TraceEventType.Verbose,
                                $"SetPathFormat but {m_regularity}, {regular} is already set to {formatId} so nothing to do.");
                        }

                        result = true;
                    }
                    else
                    {
                        // Works on a copy of the current list, so the function's value changes
                        // only through SetValue below.
                        var newIds = currentIds.ToList();

                        // Finds the nearest format starting at or before formatEnd. If it has
                        // several components, its last path becomes formatToRangeEnd. A
                        // single-component match stops the scan and leaves -1, so in a valid list
                        // no old format reaches past the new range.
                        int formatToRangeEnd = -1;
                        for (int scan = formatEnd;
                            scan >= AssignerRegularityHelper.Min(m_regularity);
                            --scan)
                        {
                            FormatId scanId = currentIds[scan];
                            if (scanId != null)
                            {
                                int scanEnd = scan + scanId.NumComponents - 1;
                                if (scanEnd <= scan)
                                {
                                    break;
                                }

                                formatToRangeEnd = scanEnd;
                                break;
                            }
                        }

                        // Paths beyond the new format that the old one covered become Mono.
                        // Replacing a four-component format at 3 (covering 3..6) with Stereo gives
                        // formatEnd 4; the scan finds 3 ending at 6, so 5 and 6 become Mono, and 4
                        // is nulled below.
                        for (int repaint = regular + normalisedNumComponents; repaint <= formatToRangeEnd; ++repaint)
                        {
                            newIds[repaint] = s_monoFormatId;
                        }

                        // The new format's own extra components are set to null, which marks them
                        // as owned by this regular.
                        for (int clear = (regular + 1);
                            clear <= regular + normalisedNumComponents - 1;
                            ++clear)
                        {
                            newIds[clear] = null;
                        }

                        // A null entry means an earlier format covers this path, and the nearest
                        // earlier non-null entry is its owner. When the owner's range reaches this
                        // regular, the owner and the paths between are turned to Mono before this
                        // path takes its format. With Stereo at 1, setting 2 to Mono makes 1 Mono
                        // and 2 Mono.
                        if (currentIds[regular] == null)
                        {
                            int? startRange = null;
                            for (int scan = regular - 1;
                                scan >= AssignerRegularityHelper.Min(m_regularity);
                                --scan)
                            {
                                FormatId scanId = currentIds[scan];
                                if (scanId != null)
                                {
                                    startRange = scan;
                                    break;
                                }
                            }

                            if (startRange.HasValue &&
                                startRange + currentIds[startRange.Value].NumComponents - 1 >= regular)
                            {
                                for (int clear = startRange.Value; clear < regular; ++clear)
                                {
                                    newIds[clear] = s_monoFormatId;
                                }
                            }
                            else
                            {
                                // Reached when no earlier format covers the null entry. The new
                                // format is still written below.
                                s_trace.TraceEvent(TraceEventType.Error,
                                    $"SetPathFormat: {m_regularity}, {regular} masked by an earlier Path ({startRange}), but shouldn't be masking.");
                            }
                        }

                        newIds[regular] = formatId;

                        if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                        {
                            s_trace.TraceEvent(TraceEventType.Verbose,
                                $"SetPathFormat about to set formats for {m_regularity} to {newIds.AsString(false, false)}");
                        }

                        // Hands the new list to the function; no block is called directly from
                        // here.
                        m_regularityFormatsFunction.SetValue(
                            new FormatIdListValueEventArgs(newIds),
                            false,
                            FunctionNewValueOrigin.Unknown);

                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the function's current list rather than what was last applied, so it can report a
        /// format a block has not been given yet. An invalid regular gives null and traces an
        /// error.
        /// </summary>
        public FormatId GetPathFormat(int regular)
        {
            var formatIds = m_regularityFormatsFunction.CurrentFormatIdList.FormatIds;
            if (AssignerRegularityHelper.IsRegularValid(m_regularity, regular))
            {
                return formatIds[regular];
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error,
                    $"GetPathFormat called with invalid regular {regular} for regularity {m_regularity}.");
                return null;
            }
        }

        /// <summary>
        /// Returns true when the list needs no change, and correctedFormatIdList is then the very
        /// same reference. Otherwise returns false with a new, corrected list. Each step copies the
        /// list only on its first change, so reference equality with the input shows whether
        /// anything was corrected.
        /// </summary>
        public bool CheckFormatIdListValid(
            IReadOnlyList<FormatId> formatIdList,
            out IReadOnlyList<FormatId> correctedFormatIdList)
        {
            correctedFormatIdList = formatIdList;

            // Always coerce to correct size.
            if (formatIdList.Count != AssignerRegularityHelper.Max(m_regularity) + 1)
            {
                var tempFormats = new FormatId[AssignerRegularityHelper.Max(m_regularity) + 1];
                for (int i = 0;
                    i < Math.Min(formatIdList.Count, tempFormats.Length);
                    ++i)
                {
                    tempFormats[i] = formatIdList[i];
                }

                for (int i = formatIdList.Count; i < tempFormats.Length; ++i)
                {
                    tempFormats[i] = s_monoFormatId;
                }

                s_trace.TraceEvent(TraceEventType.Information,
                    $"CheckFormatIdListValid corrected {m_regularity} list size from {formatIdList.Count} to {tempFormats.Length}.");
                correctedFormatIdList = tempFormats;
            }

            // This block doesn't provide the earlier Paths; these should be dummy placeholders effectively, and set to null.
            FormatId[] tempFormatIds = null;
            for (int i = 0; i < AssignerRegularityHelper.Min(m_regularity); ++i)
            {
                if (correctedFormatIdList[i] != null)
                {
                    tempFormatIds = tempFormatIds ?? correctedFormatIdList.ToArray();
                    tempFormatIds[i] = null;
                }
            }

            if (tempFormatIds != null)
            {
                s_trace.TraceEvent(TraceEventType.Information,
                    $"CheckFormatIdListValid removed format(s) from {m_regularity} initial dummy list entries.");
            }

            correctedFormatIdList = tempFormatIds ?? correctedFormatIdList;

            // If a Path is unallocated then it must be set to Mono, if it's allocated to an odd numbered Path,
            // then it must be set to a odd numbered multi-component Format, and if it's allocated to an even
            // numbered Path, then it must be set to null (since it'll be actually set when the adjacent Odd numbered
            // Path gets set).
            tempFormatIds = null;
            // Counts how many following paths the last started format still covers. Entries inside
            // that range must be null.
            int rangeRemaining = 0;
            foreach (var regular in AssignerRegularityHelper.AllRegulars(m_regularity))
            {
                var formatId = correctedFormatIdList[regular];
                var newFormatId = formatId;

                // At a range start, these entries become Mono: a null entry, a format wider than
                // Stereo under the restriction, a multi-component format on an even regular when
                // formats start on odd paths, and a format that overruns Max.
                if (rangeRemaining == 0)
                {
                    if (formatId == null)
                    {
                        newFormatId = s_monoFormatId;
                        s_trace.TraceEvent(TraceEventType.Information,
                            $"CheckFormatIdListValid replacing empty format with Mono for {m_regularity}, {regular}.");
                    }
                    else if (m_restrictToMaxStereo && formatId.NumComponents > 2)
                    {
                        newFormatId = s_monoFormatId;
                        s_trace.TraceEvent(TraceEventType.Information,
                            $"CheckFormatIdListValid replacing unsupported format {formatId} with Mono for {m_regularity}, {regular}.");
                    }
                    else
                    {
                        if (m_formatsStartOnOddPaths && formatId.NumComponents > 1 && regular % 2 == 0)
                        {
                            newFormatId = s_monoFormatId;
                            s_trace.TraceEvent(TraceEventType.Information,
                                $"CheckFormatIdListValid can't start wide format {formatId} on even Path {m_regularity}, {regular}; replacing with Mono.");
                        }

                        // This test uses the original formatId, so it can overwrite a Mono already
                        // chosen by the even-path check; either way the result is Mono.
                        if (regular + formatId.NumComponents - 1 > AssignerRegularityHelper.Max(m_regularity))
                        {
                            newFormatId = s_monoFormatId;
                            s_trace.TraceEvent(TraceEventType.Information,
                                $"CheckFormatIdListValid format {formatId} doesn't fit starting at {m_regularity}, {regular}; replacing with Mono.");
                        }
                    }

                    // The range length comes from the format actually kept, and NoFormatId covers
                    // no extra paths. With formats starting on odd paths, regulars 1..4 holding
                    // Stereo, Mono, null, null become Stereo, null, Mono, Mono.
                    rangeRemaining = newFormatId.Equals(FormatId.NoFormatId) ? 0 : newFormatId.NumComponents - 1;
                }
                else
                {
                    if (formatId != null)
                    {
                        newFormatId = null;
                        s_trace.TraceEvent(TraceEventType.Information,
                            $"CheckFormatIdListValid replacing format {formatId} with null as {m_regularity}, {regular} is being used by a previous Path's Format.");
                    }

                    --rangeRemaining;
                }

                if (!Equals(newFormatId, formatId))
                {
                    tempFormatIds = tempFormatIds ?? correctedFormatIdList.ToArray();
                    tempFormatIds[regular] = newFormatId;
                }
            }

            correctedFormatIdList = tempFormatIds ?? correctedFormatIdList;

            // Here valid is true when a corrected copy was produced, so the method returns its
            // negation.
            bool valid = !ReferenceEquals(correctedFormatIdList, formatIdList);
            if (valid && s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                s_trace.TraceEvent(TraceEventType.Verbose,
                    "CheckFormatIdListValid converted format ID list: " +
                    formatIdList.AsString(false, false));
                s_trace.TraceEvent(TraceEventType.Verbose,
                    "                              to format ID list: " +
                    correctedFormatIdList.AsString(false, false));
            }

            return !valid;
        }
    }

    /// <summary>
    /// The per-console generic function that holds one regularity's format list. It validates
    /// incoming lists through the manager and asks the manager to push changes to the blocks.
    /// </summary>
    internal class ConsecutiveBlockRegularityFormatsFunction : FormatIdListGenericFunction
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource(
                "ConsecutiveBlockRegularityFormatsFunction");

        private static readonly IReadOnlyList<string> s_legends = new[] { "Fmts", "Formats" };

        private readonly ConsecutiveBlockRegularityFormatManager m_regularityFormatManager;

        public ConsecutiveBlockRegularityFormatsFunction(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            FormatIdListValueEventArgs initValue,
            ConsecutiveBlockRegularityFormatManager regularityFormatManager)
            : base(initValue)
        {
            m_regularityFormatManager = regularityFormatManager;

            // Wires an assigner function with the Fmts/Formats legends, console-level storage for
            // the regularity, and no grouping.
            SetFunctions(
                new FormatIdListGenericAssignerFunction(name, regularity, regular, index, s_legends, this),
                GenericFunctionResources.MakeGenericStorage(GenericFunctionStorageClass.ConsoleStorage, this, regularity),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                s_trace.TraceEvent(TraceEventType.Verbose, $"UpdateHardware called. Value {CurrentFormatIdList.FormatIds}");
            }

            // Only the entries that differ from the last applied list reach their blocks.
            m_regularityFormatManager.ApplyChangedFormats(
                GenericStorage.Loading ? FormatChangeType.Load : FormatChangeType.Load);
        }

        /// <summary>
        /// A valid list is returned unchanged, and a corrected list is wrapped in new event args. A
        /// value of any other type is replaced by the initial list given to the constructor.
        /// </summary>
        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            if (requestedVal is FormatIdListValueEventArgs formatIdListValue)
            {
                if (m_regularityFormatManager.CheckFormatIdListValid(formatIdListValue.FormatIds,
                    out var correctedFormatIdList))
                {
                    return requestedVal;
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Information,
                        $"RestrictValue for {GenericAssignerFunction.Id} given invalid format list so corrected.");
                    return new FormatIdListValueEventArgs(correctedFormatIdList);
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error,
                    $"RestrictValue for {GenericAssignerFunction.Id} given value of incorrect type: {requestedVal}");
                return InitValue;
            }
        }
    }
}
