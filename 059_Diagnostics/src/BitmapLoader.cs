/*
 * Contract pairing one action, DisposeToolbar, with a read-only LastResetTime timestamp.
 */
using System;

namespace PRIRORA.Diagnostics
{
    public interface BitmapLoader
    {
        void DisposeToolbar();

        DateTime LastResetTime { get; }
    }
}
