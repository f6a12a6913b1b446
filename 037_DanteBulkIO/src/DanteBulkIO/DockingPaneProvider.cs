/*
 * Exposes the numbered input and output domains of a MADI port to recorder IO consumers. The
 * constructor reads both arrays from the port object once. Index lookups go through the explicit
 * IProvidesRecorderIO methods, which return null for indexes past the end. The audio sub-host is
 * fetched from the shared lookup on each access.
 */
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Endpoints;
using PRIRORA.RehearseMode;
using System;
using System.Collections.Generic;

namespace DanteBulkIO
{
    internal sealed class DockingPaneProvider : HardwareObject, IProvidesRecorderIO, IDisposable
    {
        #region Fields

        private readonly Domain[] inputDomains;
        private readonly Domain[] outputDomains;

        #endregion

        #region Construction

        /// <summary>
        /// Each property is read once here, so later reassignment of the port object's arrays is
        /// not seen by this instance.
        /// </summary>
        public DockingPaneProvider(PRIRORA.BulkIO.MadiPortNetDomains madiPortNetDomains)
        {
            this.inputDomains = madiPortNetDomains.NumberedInputDomains;
            this.outputDomains = madiPortNetDomains.NumberedOutputDomains;
        }

        #endregion

        #region Properties

        public SubHost AudioSubHost
        {
            get
            {
                // Resolved through the singleton lookup on every get rather than cached in a
                // field.
                return SubHostLookup.Instance.GetSubHost(SubHostID.Audio);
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

        #endregion

        #region IProvidesRecorderIO Members

        Domain IProvidesRecorderIO.GetInput(ushort index)
        {
            // The index is unsigned, so only the upper bound needs checking: with 64 inputs, index
            // 64 returns null instead of throwing IndexOutOfRangeException.
            if (this.inputDomains.Length <= index)
            {
                return null;
            }

            return this.inputDomains[index];
        }

        /// <summary>
        /// Same bounds rule as GetInput, applied to the output array.
        /// </summary>
        Domain IProvidesRecorderIO.GetOutput(ushort index)
        {
            if (this.outputDomains.Length <= index)
            {
                return null;
            }

            return this.outputDomains[index];
        }

        #endregion
    }
}
