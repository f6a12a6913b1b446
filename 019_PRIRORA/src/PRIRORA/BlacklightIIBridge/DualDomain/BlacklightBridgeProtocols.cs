/*
 * A singleton pairing the Blacklight TDM protocol with the Dante protocol for dual-domain routing.
 * Both are taken from their own singletons at construction. Instance is a static field set from
 * lazy.Value during type initialization, so the object is created when the type initializes rather
 * than on first use.
 */
using PRIRORA.BulkIO;
using PRIRORA.TempestDante;
using System;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    public sealed class BlacklightBridgeProtocols : PRIRORA.DualDomainRouting.ISpecifiesDualDomainProtocols
    {

        /// <summary>
        /// Must stay declared above Instance: static initializers run in textual order, and
        /// Instance reads this field.
        /// </summary>
        private static readonly Lazy<BlacklightBridgeProtocols> lazy = new Lazy<BlacklightBridgeProtocols>(() => new BlacklightBridgeProtocols());

        public static BlacklightBridgeProtocols Instance = lazy.Value;

        private readonly Blacklight.BlacklightCommunicationsProtocol blacklightCommunicationsProtocol;
        private readonly DanteCommunicationsProtocol danteCommunicationsProtocol;

        private BlacklightBridgeProtocols()
        {
            blacklightCommunicationsProtocol = Blacklight.BlacklightCommunicationsProtocol.Instance;
            danteCommunicationsProtocol = DanteCommunicationsProtocol.Instance;
        }

        public TdmCommunicationsProtocol TdmProtocol
        {
            get
            {
                // The Blacklight protocol is exposed through its TdmCommunicationsProtocol base
                // type.
                return blacklightCommunicationsProtocol;
            }
        }

        public DanteCommunicationsProtocol DanteProtocol
        {
            get
            {
                return danteCommunicationsProtocol;
            }
        }
    }
}
