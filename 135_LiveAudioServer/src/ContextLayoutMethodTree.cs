using System;

namespace LiveAudioServer;

/// <summary>
/// Combinable flags; zero stands for no flag set.
/// </summary>
[Flags]
public enum ContextLayoutMethodTree
{
    outputCollection = 0,
    childWrapper = 1,
    previousLine = 2,
    logCollection = 4,
}
