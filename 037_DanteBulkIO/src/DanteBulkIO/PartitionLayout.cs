/*
 * Exposes numbered input and output domains, taken from a MadiPortNetDomains when the object is
 * built, as recorder I/O. The constructor stores the two arrays it is given, and everything else
 * reads from them. Inputs and Outputs enumerate the arrays. The explicit GetInput and GetOutput
 * return the domain at an index, or null when the index is past the end. AudioSubHost asks the
 * shared SubHostLookup for the Dante sub host.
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
    internal sealed class PartitionLayout : HardwareObject, IProvidesRecorderIO, IDisposable
    {
        readonly Domain[] inputDomains;
        readonly Domain[] outputDomains;

        public
            PartitionLayout
            (MadiPortNetDomains
             portDomains)
        {
            this.inputDomains = portDomains.NumberedInputDomains;
            this.outputDomains = portDomains.NumberedOutputDomains;
        }

        /// <summary>
        /// The sub host is looked up on every read, not cached in a field.
        /// </summary>
        public
            SubHost
            AudioSubHost
            =>
                SubHostLookup
                    .Instance
                    .GetSubHost
                        (SubHostID
                             .Dante);

        public
            IEnumerable<Domain>
            Inputs
            =>
                inputDomains;

        public
            IEnumerable<Domain>
            Outputs
            =>
                outputDomains;

        Domain
            IProvidesRecorderIO
            .GetInput
            (ushort
             index)
        {
            // A ushort is never negative, so only the upper bound needs a check. For example, with
            // 8 input domains, index 7 returns the last one and index 8 returns null instead of
            // throwing.
            return
                this
                    .inputDomains
                    .Length
                >
                index
                    ? this
                          .inputDomains[
                              index]
                    : null;
        }

        Domain
            IProvidesRecorderIO
            .GetOutput
            (ushort
             index)
        {
            // Same bounds rule as GetInput, applied to the output array.
            return
                this
                    .outputDomains
                    .Length
                >
                index
                    ? this
                          .outputDomains[
                              index]
                    : null;
        }
    }
}
