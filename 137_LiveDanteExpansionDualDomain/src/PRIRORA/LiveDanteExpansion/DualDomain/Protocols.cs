/*
 * Holds the MADI and Dante communications protocols injected by MEF and serves them through
 * ISpecifiesDualDomainProtocols. The TDM protocol is not a separate object: it is the MADI
 * protocol, returned as its TdmCommunicationsProtocol type.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante;
using PRIRORA.Madi;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Provides the actual communications protocols when requested.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export]
    public sealed class Protocols : ISpecifiesDualDomainProtocols
    {
        readonly MadiCommunicationsProtocol madiProtocol;
        readonly CommunicationsProtocol danteProtocol;

        [ImportingConstructor]
        Protocols( MadiCommunicationsProtocol madiProtocol , CommunicationsProtocol danteProtocol )
        {
            this.madiProtocol = madiProtocol;
            this.danteProtocol = danteProtocol;
        }

        public MadiCommunicationsProtocol MadiProtocol { get { return this.madiProtocol; } }

        /// <summary>
        /// Returns the same instance as MadiProtocol, so callers asking for TDM and for MADI get
        /// one object.
        /// </summary>
        public TdmCommunicationsProtocol TdmProtocol { get { return this.MadiProtocol; } }

        public CommunicationsProtocol DanteProtocol { get { return this.danteProtocol; } }
    }
}
