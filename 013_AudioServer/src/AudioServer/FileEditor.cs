/*
 * Contract with an integer property and a parameterless Action event.
 */
using System;

namespace AudioServer;

internal interface FileEditor
{
    int DeleteDomain { get; }
    event Action namesCache;
}
