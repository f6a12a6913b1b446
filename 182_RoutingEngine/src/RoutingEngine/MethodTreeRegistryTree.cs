/*
 * Finds or claims a relay stream on the host that sits between two connections: the incoming one
 * must end on the host where the outgoing one starts. Each failed check returns null and records
 * the reason in Result; only a host mismatch throws. A relay already bound to the designer's
 * sender is reused before a free one is taken.
 */
using System;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using ActivatorHelperRegistryTree = PRIRORA.RoutingEngine.Route.ActivatorHelperRegistryTree;

namespace PRIRORA.RoutingEngine
{
    internal class MethodTreeRegistryTree : DomainLayoutRegistryTree
    {
        private EmulatorDesignerRegistryTree designer;

        public MethodTreeRegistryTree(TeltanexFactoryRegistryTree context, 
                                    ActivatorHelperRegistryTree route,
                                    EmulatorDesignerRegistryTree designer)
            : base(context, route)
        {
            this.designer = designer;
        }

        /// <summary>
        /// Example: an incoming connection ending on host A with an outgoing one leaving host B
        /// throws, since no single relay node joins them.
        /// </summary>
        private TemplateSetRegistryTree GetRelayNode(Connection incoming, Connection outgoing)
        {
            var hostId = incoming.ToTerminal.HostID;
            if (hostId != outgoing.FromTerminal.HostID)
            {
                throw new ArgumentException("Invalid combination of connections");
            }
            return EnableMethodAndTestStream(hostId);
        }

        public WindowSetRegistryTree ListFormAndTestStream(Connection incoming, Connection outgoing)
        {
            var relay = GetRelayNode(incoming, outgoing);
            if (relay == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            var target = EnableMethodAndTestStream(outgoing.ToTerminal.HostID);
            if (target == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // The relay may be usable here, but a target of this type is refused as NotSupported
            // before the relay is examined.
            var config = target as ConfigHelperRegistryTree;
            if (config != null)
            {
                Result = Result.NotSupported;
                return null;
            }

            var stack = relay as ToolbarStackRegistryTree;
            if (stack == null)
            {
                Result = Result.NoStream;
                return null;
            }

            // When incoming is not virtual, DisconnectDialog requires the free relay's Rx slot to
            // equal the sender's Tx slot.
            var sender = designer.JoinAspect as TreeNodeLoaderRegistryTree;
            if (sender == null)
            {
                Result = Result.NoStream;
                return null;
            }
            var slot = sender.Tx.SlotNumber;
            // Reuse comes first, so a sender whose relay is already bound to it on this outgoing
            // terminal gets that relay back and does not consume another free relay.
            var stream = relay.SplitStore(sender, outgoing);

            if (stream == null)
                stream = stack.DisconnectDialog(incoming, slot, outgoing);
            // No bound and no free relay stream gives InsufficientResources; on success Result is
            // Ok.
            if (stream == null)
            {
                Result = Result.InsufficientResources;
            }
            else
            {
                Result = Result.Ok;
            }
            return stream;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    designer = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
