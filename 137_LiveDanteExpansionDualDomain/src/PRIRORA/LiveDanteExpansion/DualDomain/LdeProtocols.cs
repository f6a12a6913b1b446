/*
 * A singleton that pairs the MADI protocol, exposed as the TDM protocol, with the Dante protocol
 * for dual-domain routing.
 */
using System;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.Madi;
using PRIRORA.TempestDante;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    public sealed class LdeProtocols 
        : ISpecifiesDualDomainProtocols
    {
        private readonly MadiCommunicationsProtocol madiProtocol;
        private readonly DanteCommunicationsProtocol danteHighLevelProtocol;

        private LdeProtocols()
        {
            madiProtocol = MadiCommunicationsProtocol.Instance;
            danteHighLevelProtocol = DanteCommunicationsProtocol.Instance;
        }

        private static readonly Lazy<LdeProtocols> LazyValue =
            new Lazy<LdeProtocols>(() => new LdeProtocols());
        /// <summary>
        /// LazyValue.Value is read during static initialisation, so the object is built when the
        /// type initialises and not on first use. LazyValue must stay declared above this field,
        /// because static fields initialise in textual order.
        /// </summary>
        public static LdeProtocols Instance = LazyValue.Value;

        public TdmCommunicationsProtocol TdmProtocol
        {
            get { return madiProtocol; }
        }

        public DanteCommunicationsProtocol DanteProtocol
        {
            get { return danteHighLevelProtocol; }
        }
    }
}
