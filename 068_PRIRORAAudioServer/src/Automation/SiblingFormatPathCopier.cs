/*
 * Wraps a plain PathCopier so that copies between sibling-formatted paths pair each source sibling
 * with destinations of the same format component. The source is expanded to its sibling list, and
 * every destination to itself plus its siblings, using the FormatGroupReporter block. Each source
 * sibling is copied to the pooled destinations whose format component equals its own, and those
 * destinations then leave the pool. Whatever remains unmatched is copied from the original source
 * in one final call.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Utils.Collections;

namespace PRIRORA.AudioServer.Automation
{
    public class SiblingFormatPathCopier : IPathCopier
    {
        /// <summary>
        /// Does the actual snapshot copy for each matched group and for the leftover pool.
        /// </summary>
        private readonly IPathCopier m_pathCopier;
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("SiblingFormatPathCopier", SourceLevels.Information);

        public SiblingFormatPathCopier()
        {
            m_pathCopier = new PathCopier();
        }
        public void CopyTo(Path source, IEnumerable<Path> dests, IReadOnlyCollection<AutoSection> autoSections)
        {
            IReadOnlyList<Path> sources = null;
            // A sibling-formatted source without a reporter block is traced as an error and then
            // treated as a lone source by the fallback below.
            if (source.Regularity.IsSiblingFormattedRegularity())
            {
                if (source.GetProcessingBlock(Path.ProcessingBlockType.FormatGroupReporter) is FormatGroupReporterProcessingBlock srcBlock)
                {
                    sources = srcBlock.SiblingPaths;
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, $"CopyTo called with Sibling-Formattable Source {source}, but failed to find FormatGroupReporter block to get format details.");
                }
            }

            sources = sources ?? new[] {source};

            // A set, so a destination given directly and also reached as another destination's
            // sibling is copied only once.
            var dstPool = new HashSet<Path>();
            foreach (var dst in dests)
            {
                if (dst.Regularity.IsSiblingFormattedRegularity())
                {
                    if (dst.GetProcessingBlock(Path.ProcessingBlockType.FormatGroupReporter) is FormatGroupReporterProcessingBlock dstBlock)
                    {
                        dstPool.AddRange(dstBlock.SiblingPaths);
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, $"CopyTo called with Sibling-Formattable dest {dst}, but failed to find FormatGroupReporter block to get format details.");
                    }
                }

                // The named destination is always pooled, even when its reporter block is missing.
                dstPool.Add(dst);
            }
            
            foreach (var src in sources)
            {
                var srcFormatComponent = GetPathFormatComponent(src);
                // A source with no reporter block yields null and is skipped, leaving its would-be
                // destinations in the pool for the fallback copy.
                if (srcFormatComponent != null)
                {
                    var toCopyOver = new List<Path>();
                    foreach (var dst in dstPool)
                    {
                        var dstFormatComponent = GetPathFormatComponent(dst);
                        // A destination with no reporter block has a null component, so it never
                        // matches here and stays in the pool.
                        if (dstFormatComponent == srcFormatComponent)
                        {
                            toCopyOver.Add(dst);
                        }
                    }

                    m_pathCopier.CopyTo(src, toCopyOver, autoSections);

                    // Removing matches means each destination is copied from at most one source
                    // sibling, the first whose component matches.
                    foreach (var dst in toCopyOver)
                    {
                        dstPool.Remove(dst);
                    }
                }
            }

            // Example: source siblings with components A and B and destinations with A, B and C
            // give A to A and B to B, and C is copied from the original source.
            if (dstPool.Count > 0)
            {
                m_pathCopier.CopyTo(source, dstPool, autoSections);
            }
        }


        /// <summary>
        /// Returns null when the path has no FormatGroupReporter block.
        /// </summary>
        private static FormatComponent GetPathFormatComponent(Path path)
        {
            return (path.GetProcessingBlock(Path.ProcessingBlockType.FormatGroupReporter) as FormatGroupReporterProcessingBlock)?.PathFormatComponent;
        }
    }
}
