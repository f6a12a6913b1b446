/*
 * Abstract configuration that tells, for a given regularity, which processing block types a path
 * includes; subclasses share one trace source.
 */
using System.Collections.Generic;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.PathLib
{
    public abstract class PathConfig
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("PathConfig");

        public abstract IReadOnlyList<Path.ProcessingBlockType> GetProcessingBlockTypesIncluded(
            AssignerRegularity regularity);
    }
}
