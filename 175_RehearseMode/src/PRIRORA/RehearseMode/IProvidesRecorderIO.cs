/*
 * Supplies a recorder's input and output domains, as sequences or by zero-based index, plus its
 * audio sub-host, and is disposable.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RehearseMode
{
    public interface IProvidesRecorderIO : IDisposable
    {
        SubHost AudioSubHost { get; }

        IEnumerable<Domain> Inputs { get; }
        IEnumerable<Domain> Outputs { get; }

        Domain GetInput(ushort zeroBasedIndex);
        Domain GetOutput(ushort zeroBasedIndex);
    }
}
