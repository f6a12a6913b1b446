/*
 * Exposes a trace source, a name and an online state to readers.
 */
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
    internal interface ContextCollection
    {
        TraceSource TraceSource { get; }

        string Name { get; }

        bool IsOnline { get; }
    }
}
