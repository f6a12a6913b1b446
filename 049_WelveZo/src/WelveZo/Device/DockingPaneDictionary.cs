/*
 * Declares members exposing a trace source, a name and an online flag.
 */
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
  internal interface DockingPaneDictionary
  {
    TraceSource TraceSource { get; }

    string Name { get; }

    bool IsOnline { get; }
  }
}
