/*
 * A flags enum whose four single-bit values can be combined with bitwise OR.
 */
using System;

namespace PRIRORA.IODevice
{
    [Flags]
    public enum AddinEventArgsRegistryTree
    {
        urlList = 1,

        cancelInitialized = 2,

        parentVersion = 4,

        childUrl = 8
    }
}
