/*
 * Contract exposing a trace source, a name and an online flag.
 */
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
    interface ToolbarCollection
    {
        TraceSource TraceSource { get; }
        string Name { get; }
        bool IsOnline { get; }
    }
}
