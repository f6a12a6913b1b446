/*
 * Serves a fixed set of numbered input and output domains, taken from a port-domain object at
 * construction, to recorder code via IProvidesRecorderIO. Index lookups and the Inputs and Outputs
 * enumerations read the same two arrays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace DanteBulkIO
{
    internal sealed class AssemblyEditor : HardwareObject, IProvidesRecorderIO, IDisposable
    {
        private readonly Domain[] inputDomains;
        private readonly Domain[] outputDomains;

        #region Constructor
        public AssemblyEditor(MadiPortNetDomains portDomains)
        {
            inputDomains = portDomains.NumberedInputDomains;
            outputDomains = portDomains.NumberedOutputDomains;
        }
        #endregion

        #region IProvidesRecorderIO implementation

        /// <summary>
        /// Resolved through the SubHostLookup singleton on each read, not cached.
        /// </summary>
        public SubHost AudioSubHost
        {
            get
            {
                return SubHostLookup.Instance.GetSubHost(SubHostID.DanteAudioEndpoint);
            }
        }

        public IEnumerable<Domain> Inputs
        {
            get
            {
                return inputDomains;
            }
        }

        public IEnumerable<Domain> Outputs
        {
            get
            {
                return outputDomains;
            }
        }

        /// <summary>
        /// Index is unsigned, so only the upper bound is checked; an index past the end yields null
        /// instead of throwing, e.g. index 8 on an eight-entry array.
        /// </summary>
        Domain IProvidesRecorderIO.GetInput(ushort index)
        {
            if (inputDomains.Length <= index)
                return null;
            return inputDomains[index];
        }

        /// <summary>
        /// Same bounds rule as GetInput, applied to the output array.
        /// </summary>
        Domain IProvidesRecorderIO.GetOutput(ushort index)
        {
            if (outputDomains.Length <= index)
                return null;
            return outputDomains[index];
        }

        #endregion
    }
}
