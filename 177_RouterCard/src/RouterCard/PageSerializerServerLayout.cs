/*
 * Builds menu contexts for an IO family profile and, when the profile's slot is on another host,
 * attaches a routing object to every component of each context. BuildAddin asks the subclass to
 * map the IO style to a file index through SaveReference. It then builds a MenuTreeServerLayout
 * from AttachProcess, RegisterWindow and that index. Subclasses supply these values and the style
 * mapping. The store is set to null on dispose, so IsLocal cannot run after that.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RouterCard;
using PRIRORA.SolraLor;
using PRIRORA.Madi;

namespace RouterCard
{
    internal abstract class PageSerializerServerLayout : ClientResolverServerLayout
    {
        private StoreTableServerLayout store;

        protected PageSerializerServerLayout(StoreTableServerLayout store)
        {
            this.store = store;
        }

        public abstract Signals RegisterWindow { get; }
        public abstract ushort AttachProcess { get; }
        public abstract uint activeFontAndsyncObjectCache { get; }

        public override MenuContextServerLayout[] BuildAddin(IoFamilyProfile profile)
        {
            // SaveReference returns an int; the unchecked cast keeps only its low 16 bits.
            var fileIndex = (ushort) SaveReference(profile.IoStyle);
            var menuTree = new MenuTreeServerLayout(AttachProcess, RegisterWindow, fileIndex)
            {
                activeFontAndsyncObjectCache = activeFontAndsyncObjectCache
            };
            var contexts = menuTree.BuildAddin(profile);
            // Routing is assigned only for remote slots; when the host IDs match, the contexts are
            // returned without routing.
            if (!IsLocal(profile))
            {
                foreach (var context in contexts)
                {
                    AssignRouting(context);
                }
            }
            return contexts;
        }

        private bool IsLocal(IoFamilyProfile profile)
        {
            // A profile is local when the NetManager's local ID equals the host ID in the profile
            // slot's address.
            return store.Services.DisconnectAspect<NetManager>().LocalID == profile.Slot.Address.HostID;
        }

        private void AssignRouting(MenuContextServerLayout context)
        {
            var hostId = context.Quote.Address.HostID;
            Func<Component, DiskSetServerLayout> createRouting;
            // Inputs get a SelectionTokenServerLayout on terminal 1, and outputs get a
            // SymbolScopeServerLayout on terminal 0. Both use the context's host ID and the MADI
            // protocol. Undefined and any other style throw before any routing is created.
            switch (context.Quote.IOStyle)
            {
                case IoStyle.Undefined:
                    throw new InvalidOperationException();
                case IoStyle.RouterInput:
                    createRouting = component => new SelectionTokenServerLayout(hostId, RegisterWindow,
                            new DialogSerializerServerLayout(new Terminal(hostId, 1), (short) component.Index, MadiCommunicationsProtocol.Instance, component.Address));
                    break;
                case IoStyle.RouterOutput:
                    createRouting = component => new SymbolScopeServerLayout(hostId, RegisterWindow,
                            new DialogSerializerServerLayout(new Terminal(hostId, 0), (short) component.Index, MadiCommunicationsProtocol.Instance, component.Address));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Creates one routing per component in CopyDomain, in the same order. Each component
            // index is cast to short. The whole array is then handed to ReduceSelection in one
            // call.
            var routings = context.CopyDomain.Select(createRouting)
                    .ToArray();
            context.ReduceSelection.PrintStub(routings);
        }

        protected override void ConnectProject(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    store = null;
                }
            }
            finally
            {
                // The finally block makes sure base disposal runs even if clearing the field
                // throws.
                base.ConnectProject(disposing);
            }
        }

        protected abstract int SaveReference(IoStyle style);
    }
}
