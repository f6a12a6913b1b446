/*
 * Adapts a MadiPortNetDomains to the layout interfaces. Its numbered input domains are exposed as
 * ShowFunction, its numbered output domains as EditBookmark, and the sub host is looked up by a
 * fixed ID.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using RehearseMode;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;

namespace DanteBulkIO
{
    /// <summary>
    /// Implements an <see cref="EditorSerializerServerLayout"/> that gets its inputs and outputs from a <see cref="MadiPortNetDomains"/>.
    /// </summary>
    internal sealed class DeploymentTable : DialogLoaderServerLayout, EditorSerializerServerLayout, IDisposable
    {
        /// <summary>
        /// Source of both domain sequences, assigned once in the constructor.
        /// </summary>
        private readonly MadiPortNetDomains madiPortNetDomains;

        public DeploymentTable(MadiPortNetDomains inputDomains)
        {
            this.madiPortNetDomains = inputDomains;
        }

        public SubHost DeployDockingPane
        {
            // Resolved through the SubHostLookup singleton on each get rather than stored.
            get { return SubHostLookup.Instance.GetSubHost(SubHostID.RehearseModeStateChannelPanAtmosEnableLink2); }
        }

        public IEnumerable<Domain> ShowFunction
        {
            get { return this.madiPortNetDomains.NumberedInputDomains; }
        }

        public IEnumerable<Domain> EditBookmark
        {
            get { return this.madiPortNetDomains.NumberedOutputDomains; }
        }
    }
}
