/*
 * Declares a contract that turns a sequence of unsigned integers into another sequence and exposes
 * an unsigned count.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;

    internal interface ProcessSite
    {
        System.UInt32 Count { get; }

        IEnumerable<System.UInt32> Process(IEnumerable<uint> values);
    }
}
