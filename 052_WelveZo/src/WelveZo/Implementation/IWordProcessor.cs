/*
 * Describes a processor that maps a sequence of uint words to another sequence and reports a
 * WordCount.
 */
namespace PRIRORA.WelveZo.Implementation {
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Ownership;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal interface IWordProcessor {
        uint WordCount { get; }

        IEnumerable<uint> Process(IEnumerable<uint> words);
    }
}
