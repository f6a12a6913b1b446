/*
 * Exposes a trace source, a name and an online flag, all read-only.
 */
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device;

internal interface GroupLoaderEditorSerializer
{
	TraceSource TraceSource { get; }

	string Name { get; }

	bool IsOnline { get; }
}
