/*
 * Read-only contract exposing a trace source, a name and whether the element is online.
 */
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
    internal interface DirectoryLayoutMethodTree
    {
        TraceSource TraceSource { get; }
        string Name { get; }
        bool IsOnline { get; }
    }
}
