/*
 * Declares ClearLine, a sequence of UInt64 ids, and RemovePlugin, which maps one id to a String.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public interface ProcessLoader
    {
        IEnumerable<UInt64> ClearLine { get; }

        String RemovePlugin(UInt64 id);
    }
}
