using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine {
    /// <summary>Intercept info.
    ///
    /// Associates an address and an intercept choice.
    /// </summary>
    class OptionsContextPaneSite {
        /// <summary>Address of some host.</summary>
        public Address Address { get; set; }
        /// <summary>Whether to deliver to or suppress delivery to that host by default.</summary>
        public SymbolFactoryPaneSite Result { get; set; }
    }
}
