/*
 * Holds one public static trace source, created with a fixed name and SourceLevels.Warning.
 */
namespace PRIRORA.AssignerLib;

using System.Diagnostics;
using PRIRORA.Severity;

static class PartitionSet
{
    public static readonly SeverityTraceSource lockCache =
        new SeverityTraceSource("FunctionForwardingAssignerFunction", SourceLevels.Warning);
}
