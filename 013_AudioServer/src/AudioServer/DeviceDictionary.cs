/*
 * Contract with a boolean property and a plain EventHandler event.
 */
using System;

namespace AudioServer;

internal interface DeviceDictionary
{
    bool AddNetwork { get; }
    event EventHandler nodeDisposed;
}
