/*
 * Plugs Dante into the routing engine as a NetworkOptionsRegistryTree, exposing the TempestDante
 * protocol and deciding per drive from its LoadControl signal. Of the constructor arguments, only
 * the protocol is kept.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(NetworkOptionsRegistryTree))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DanteProtocolHandler : NetworkOptionsRegistryTree
    {
        /// <summary>
        /// Value written to drive.QuoteOptions whenever SplitStore accepts a drive.
        /// </summary>
        const Int16 DefaultValue            = 0;
        readonly  PRIRORA.TempestDante.CommunicationsProtocol protocol;

        [ImportingConstructor]
        public DanteProtocolHandler
            (PRIRORA.TempestDante.CommunicationsProtocol protocol,
             DanteIORegistry  ioRegistry,
             DanteAudioSlotAssignmentRegistry slotAssignments)
        {
            this.protocol = protocol;
        }

        PRIRORA.SolraLor.CommunicationsProtocol NetworkOptionsRegistryTree.NavigateSolution
            => protocol;

        /// <summary>
        /// Exclusive and Editor return false and leave the drive untouched. The four other listed
        /// signals reset QuoteOptions to 0 and return true. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        Boolean NetworkOptionsRegistryTree.SplitStore(DriveTableRegistryTree drive, Address address)
        {
            switch (drive.LoadControl)
            {
                case Signals.Exclusive:
                case Signals.Editor:
                    return false;
                case Signals.QuoteOptions:
                case Signals.TestStream:
                case Signals.UnregisterEditor:
                case Signals.parentVersion:
                    drive.QuoteOptions = DefaultValue;
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns false for every drive and loader.
        /// </summary>
        Boolean NetworkOptionsRegistryTree.DisconnectDialog(DriveTableRegistryTree drive, TreeNodeLoaderRegistryTree loader)
        {
            return false;
        }
    }
}
