/*
 * Exposes one shared pair of node lists, one typed for SelectionStackServerLayout and one for
 * MenuManagerServerLayout, both built from the imported DomainsManager and bound to Signals.PortD
 * through the base constructor.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace MidiIO
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BuilderStreamServerLayout : MethodSettingsServerLayout<SelectionStackServerLayout, MenuManagerServerLayout>
    {
        private readonly TreeNodeListServerLayout<SelectionStackServerLayout> _internal;
        private readonly TreeNodeListServerLayout<MenuManagerServerLayout> _external;

        /// <summary>
        /// MEF supplies the DomainsManager here, and because the part is Shared the container
        /// creates a single instance, so both lists are built once.
        /// </summary>
        [ImportingConstructor]
        public BuilderStreamServerLayout([Import]DomainsManager manager)
            : base(Signals.PortD)
        {
            _internal = new TreeNodeListServerLayout<SelectionStackServerLayout>(manager);
            _external = new TreeNodeListServerLayout<MenuManagerServerLayout>(manager);
        }

        /// <summary>
        /// Each getter returns the same list created in the constructor, never a new one.
        /// </summary>
        public override TreeNodeListServerLayout<SelectionStackServerLayout> DisconnectAspect
        {
            get { return _internal; }
        }

        public override TreeNodeListServerLayout<MenuManagerServerLayout> QuoteReference
        {
            get { return _external; }
        }
    }
}
