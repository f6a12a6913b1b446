/*
 * Exposes a MADI port's numbered input and output domains as recorder I/O. The constructor stores
 * references to the two domain arrays taken from the port domains, and Inputs and Outputs return
 * those same arrays. The index lookups return null for an out-of-range index instead of throwing.
 * The audio sub-host is fetched from the lookup on every read and is always the remote one.
 */
namespace DanteBulkIO
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.BulkIO;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RehearseMode;

    internal sealed class MadiRecorderIOHardware : HardwareObject, IProvidesRecorderIO, IDisposable
    {
        private readonly Domain[] inputDomains;
        private readonly Domain[] outputDomains;

        public MadiRecorderIOHardware(MadiPortNetDomains portDomains)
        {
            inputDomains = portDomains.NumberedInputDomains;
            outputDomains = portDomains.NumberedOutputDomains;
        }

        public SubHost AudioSubHost
        {
            get
            {
                return PRIRORA.ConsoleIO.SubHostLookup.Instance.GetSubHost(PRIRORA.ConsoleIO.SubHostID.Remote);
            }
        }

        public IEnumerable<Domain> Inputs
        {
            get
            {
                return this.inputDomains;
            }
        }

        public IEnumerable<Domain> Outputs
        {
            get
            {
                return this.outputDomains;
            }
        }

        Domain IProvidesRecorderIO.GetInput(ushort index)
        {
            // Any index equal to or above the length gives null; for an 8-element array, index 8
            // returns null while index 7 returns the last domain.
            if (inputDomains.Length <= index)
            {
                return null;
            }
            return inputDomains[index];
        }

        Domain IProvidesRecorderIO.GetOutput(ushort index)
        {
            if (outputDomains.Length <= index)
            {
                return null;
            }
            return outputDomains[index];
        }
    }
}
