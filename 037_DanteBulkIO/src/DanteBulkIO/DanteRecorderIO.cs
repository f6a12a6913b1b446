/*
 * Presents a MadiPortNetDomains parent's numbered input and output domains as recorder IO, holding
 * the arrays taken at construction and resolving the audio sub-host from the shared lookup on each
 * read.
 */
using System;
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace DanteBulkIO
{
    sealed class DanteRecorderIO : HardwareObject, IProvidesRecorderIO, IDisposable
    {
        readonly Domain[] inputs, outputs;

        public DanteRecorderIO(MadiPortNetDomains parent)
        {
            inputs = parent.NumberedInputDomains;
            outputs = parent.NumberedOutputDomains;
        }

        public SubHost AudioSubHost => SubHostLookup.Instance.GetSubHost(SubHostID.DanteController);

        public IEnumerable<Domain> Inputs => inputs;

        public IEnumerable<Domain> Outputs => outputs;

        Domain IProvidesRecorderIO.GetInput(ushort index)
        {
            // Indices past the end give null instead of an exception: with 8 inputs, index 8
            // returns null.
            if (inputs.Length <= index)
                return null;
            return inputs[index];
        }

        Domain IProvidesRecorderIO.GetOutput(ushort index)
        {
            // Same null-past-the-end rule as GetInput.
            if (outputs.Length <= index)
                return null;
            return outputs[index];
        }
    }
}
