/*
 * Holds one SeverityTraceSource, created once under the "TempestDante.Metering" name, shared by
 * every reader of this static field.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering;

internal static class BitmapAttributeToolbarProvider
{
	public static readonly SeverityTraceSource lockCache = new SeverityTraceSource("TempestDante.Metering");
}
