/*
 * Holds a single static trace source, created with a fixed name when the class is first used and
 * shared by all callers.
 */
namespace PRIRORA.GenericFunctionLib;

#pragma warning disable
using PRIRORA;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;
using static PRIRORA.Severity.SeverityTraceSource;

internal static class SolutionTypeEditorSerializer
{
    public static SeverityTraceSource parentUri = new SeverityTraceSource("EnumGenericAssignerFunction");
}
