using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// The GPI Manager class
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OutlineManager : RoutingEngine.MethodSettingsServerLayout<DiskInvoker, IconOptions>
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        [ImportingConstructor()]
        public OutlineManager([Import] DomainsManager nextPropStore)
            : base(Signals.Gpio) // Does not really matter if GPI or GPO
        {
            // One list of inputs and one of outputs share the same domains manager, so both sides
            // of the routing see the same domain data.
            DisconnectAspect = new RoutingEngine.TreeNodeListServerLayout<DiskInvoker>(nextPropStore);
            // Outputs are held apart from inputs so an input can look up the output that feeds it
            // by type.
            QuoteReference = new RoutingEngine.TreeNodeListServerLayout<IconOptions>(nextPropStore);
        }

        #endregion

        #region SolraLorInstanceMaganer Members

        /// <summary>
        /// The list of available GPIService instances
        /// </summary>
        public override RoutingEngine.TreeNodeListServerLayout<DiskInvoker> DisconnectAspect { get; }

        /// <summary>
        /// The list of available GPOService instances
        /// </summary>
        public override RoutingEngine.TreeNodeListServerLayout<IconOptions> QuoteReference { get; }

        #endregion

    } // OutlineManager definition

} // Namespace GpiIO
