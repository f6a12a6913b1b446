namespace PRIRORA.RoutingEngine {
    using PRIRORA.RoutingEngine;
    using PRIRORA.CommandInterpreter;
    using PRIRORA.UtilsLib;
    using PRIRORA.SolraLor;

    /// <summary>
    /// A routing algorithm. Implementations discover routes and keep them up-and-running,
    /// adding new ones and deleting old ones when possible, as appropriate.
    /// </summary>
    internal abstract class OptionsSetPaneSite : BuilderSettingsPaneSite {
        public abstract HostID RebuildNode { get; }

        protected OptionsSetPaneSite() {}
        
        public SymbolFactoryPaneSite DetachMenu(Route route) {
            return SymbolFactoryPaneSite.currentOptions;
        }
        
        public SymbolFactoryPaneSite SearchServer(Route route) {
            return SymbolFactoryPaneSite.currentOptions;
        }
        
        public SymbolFactoryPaneSite OrderDisk(Route route) {
            return SymbolFactoryPaneSite.currentOptions;
        }
    }
}
