/*
 * Shared holder of two endpoint lookups built on the same NetManager. NodeService finds a
 * GroupService from a RegistryServerLayout's receive terminal and slot. BuilderScope finds an
 * ActionEventArgs from a ContextStackServerLayout's transmit terminal and slot. Both return null
 * for null input; otherwise they build a DialogLayoutServerLayout key and pass it to the base
 * UncheckMethod.
 */
namespace DspIO
{
    using System.ComponentModel.Composition;
    using PRIRORA.RoutingEngine;
    using PRIRORA.SolraLor;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class DialogStream
    {
        private readonly NodeService sources;

        private readonly BuilderScope destinations;

        [ImportingConstructor]
        private DialogStream(NetManager manager)
        {
            destinations = new BuilderScope(manager);
            sources = new NodeService(manager);
        }

        public NodeService SearchPartition
        {
            get
            {
                return sources;
            }
        }

        public BuilderScope DeployIcon
        {
            get
            {
                return destinations;
            }
        }

        public sealed class NodeService : DirectorySettingsServerLayout<GroupService>
        {
            public NodeService(NetManager manager) : base(manager)
            {
            }

            public GroupService DeployIcon(RegistryServerLayout input)
            {
                if (input == null)
                {
                    return null;
                }

                // The key is built from the receive (Rx) side of the input.
                return UncheckMethod(new DialogLayoutServerLayout(input.Rx.Terminal, input.Rx.SlotNumber));
            }
        }

        public sealed class BuilderScope : DirectorySettingsServerLayout<ActionEventArgs>
        {
            public BuilderScope(NetManager manager) : base(manager)
            {
            }

            public ActionEventArgs PrintStub(ContextStackServerLayout input)
            {
                if (input == null)
                {
                    return null;
                }

                // Unlike NodeService, this key comes from the transmit (Tx) side.
                return UncheckMethod(new DialogLayoutServerLayout(input.Tx.Terminal, input.Tx.SlotNumber));
            }
        }
    }
}
