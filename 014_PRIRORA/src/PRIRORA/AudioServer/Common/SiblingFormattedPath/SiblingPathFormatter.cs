/*
 * Abstract helper that makes one sibling-formatted path take its format from a chosen source path,
 * which may be another sibling or the path itself. SetPathFormat checks the leg number, removes
 * function groups made with the previous source, records the new source, applies the format and
 * leg to the path's SiblingFormattingInfo, makes function groups with a different source, and
 * optionally notifies listeners. Subclasses supply how function groups between matching processing
 * blocks are made and removed.
 */
using System.Diagnostics;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.SiblingFormattedPath
{
    public abstract class SiblingPathFormatter
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("SiblingPathFormatter", SourceLevels.Information);

        /// <summary>
        /// Null until the first SetPathFormat; afterwards either another sibling or Path itself.
        /// </summary>
        private ISiblingFormattedPath m_FormatSource; // Guarded by m_syncObject
        private readonly ISiblingFormattedPath m_SiblingFormattedPath;

        protected SiblingPathFormatter(ISiblingFormattedPath siblingFormattedPath)
        {
            m_SiblingFormattedPath = siblingFormattedPath;
            // Path reads the field assigned just above, so that assignment must come first; every
            // block then reports format components through the path's SiblingFormattingInfo.
            foreach (ProcessingBlock processingBlock in Path.AsPath.AllProcessingBlocks)
            {
                processingBlock.FormatComponentInfo = Path.SiblingFormattingInfo;
            }
        }

        public ISiblingFormattedPath Path
        {
            get { return m_SiblingFormattedPath; }
        }

        protected abstract void MakeFunctionGroups(ProcessingBlock firstBlock, ProcessingBlock otherBlock);
        protected abstract void RemoveFunctionGroups(ProcessingBlock firstBlock, ProcessingBlock otherBlock);

        private readonly object m_syncObject = new object();

        public void SetPathFormat(ISiblingFormattedPath firstPath, Format format, int legNumber,
                                  FormatChangeType formatChangeOrigin, bool notifyFormatInfoChanged = true)
        {
            // A null NumComponents makes the first comparison false, so a null format passes only
            // with leg 0; with a two-component format, leg 1 passes and leg 2 is rejected without
            // changing anything.
            if (legNumber >= format?.NumComponents || (format == null && legNumber != 0))
            {
                s_trace.TraceEvent(TraceEventType.Error,
                    $"SetFormat called with invalid legNumber {legNumber} for Format {format}.");
                return;
            }

            // Groups built with the old source are removed before the new one is recorded,
            // otherwise they would remain after the path stops following that sibling.
            ReleaseFormatSource();
            lock (m_syncObject)
            {
                m_FormatSource = firstPath;
            }

            Path.SiblingFormattingInfo.Mutate(format, legNumber);

            // Manage the creation, deleting or modification of any function group
            // that has a dependency on the current or previous formatting state
            if (firstPath != Path)
            {
                // A path that is its own source has no sibling to group with.
                ProcessFunctionGroups(firstPath, Path, FunctionGroupOperation.Make);
            }

            // Passing false leaves the notification to a later NotifyFormatInfoChanged call.
            if (notifyFormatInfoChanged)
            {
                NotifyFormatInfoChanged(formatChangeOrigin);
            }
        }

        public void NotifyFormatInfoChanged(FormatChangeType formatChangeOrigin)
        {
            Path.SiblingFormattingInfo.NotifyFormatInfoChanged(formatChangeOrigin);
        }

        private void ReleaseFormatSource()
        {
            ISiblingFormattedPath oldPath = null;

            lock (m_syncObject)
            {
                // On the first call the source is null, so it becomes Path while oldPath stays
                // null and no groups are removed; when the source is already Path nothing changes.
                if (m_FormatSource != Path)
                {
                    oldPath = m_FormatSource;
                    m_FormatSource = Path;
                }
            }

            if (oldPath != null)
            {
                ProcessFunctionGroups(oldPath, Path, FunctionGroupOperation.Remove);
            }
        }

        private enum FunctionGroupOperation
        {
            Make,
            Remove,
        }

        private void ProcessFunctionGroups(ISiblingFormattedPath firstPath, ISiblingFormattedPath secondPath,
                                           FunctionGroupOperation type)
        {
            // Only block types present on both paths are paired; the types come from the first
            // path, so a type that only the second path has is skipped.
            foreach (PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType processingBlockType in firstPath.AsPath.AllProcessingBlockTypes)
            {
                ProcessingBlock firstProcessingBlock = firstPath.AsPath.GetProcessingBlock(processingBlockType);
                ProcessingBlock secondProcessingBlock = secondPath.AsPath.GetProcessingBlock(processingBlockType);
                if (firstProcessingBlock != null && secondProcessingBlock != null)
                {
                    switch (type)
                    {
                        case FunctionGroupOperation.Make:
                            MakeFunctionGroups(firstProcessingBlock, secondProcessingBlock);
                            break;
                        case FunctionGroupOperation.Remove:
                            RemoveFunctionGroups(firstProcessingBlock, secondProcessingBlock);
                            break;
                    }
                }
            }
        }
    }
}
