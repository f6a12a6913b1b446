/*
 * Wraps the numbered input and output domains of a MadiPortNetDomains so they can be enumerated or
 * fetched by index for recorder IO. Both arrays are captured once in the constructor and only read
 * afterwards.
 */
using System;
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.RehearseMode;

namespace DanteBulkIO
{
    internal sealed class DomainSet : HardwareObject, IProvidesRecorderIO, IDisposable
    {
        readonly Domain[] _inputDomains;
        readonly Domain[] _outputDomains;

        public DomainSet(MadiPortNetDomains domains)
        {
            _inputDomains = domains.NumberedInputDomains;
            _outputDomains = domains.NumberedOutputDomains;
        }

        /// <summary>
        /// The sub-host is looked up again on every read rather than cached.
        /// </summary>
        public SubHost AudioSubHost => SubHostLookup.Instance.GetSubHost(SubHostID.DanteAudio);

        public IEnumerable<Domain> Inputs => _inputDomains;

        public IEnumerable<Domain> Outputs => _outputDomains;

        Domain IProvidesRecorderIO.GetInput(ushort index)
        {
            // An out-of-range index returns null instead of throwing: with 8 inputs, index 8 gives
            // null. Because the index is a ushort, it can never be negative.
            if(_inputDomains.Length <= index)
                return null;

            return _inputDomains[index];
        }

        Domain IProvidesRecorderIO.GetOutput(ushort index)
        {
            if(_outputDomains.Length <= index)
                return null;

            return _outputDomains[index];
        }
    }
}
