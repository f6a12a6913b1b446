/*
 * Pairs a resolver pane site with the domain name looked up for it, and builds such pairs through
 * the nested AssemblyInvoker. One path resolves a domain's address to a context and index, and the
 * other maps an existing resolver's ProcessQueue back to an address. Both paths name the result
 * through the shared static RebuildNode, and pairs compare by value on both members.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Utils;

namespace DspIO
{
    internal class MenuItemList<T> : IEquatable<MenuItemList<T>> where
    T : class, RoutingEngine.MemoryPaneSite
    {
        private RoutingEngine.NetworkResolverPaneSite<T> childHandler;

        private DomainName sessionPosition;

        public MenuItemList()
        {
        }

        public RoutingEngine.NetworkResolverPaneSite<T> DspObject
        {
            get
            {
                return childHandler;
            }

            private set
            {
                childHandler = value;
            }
        }

        public DomainName DomainName
        {
            get
            {
                return sessionPosition;
            }

            private set
            {
                sessionPosition = value;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MenuItemList<T>);
        }

        public bool Equals(MenuItemList<T> other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Static object.Equals treats two null members as equal, so default-constructed lists
            // compare equal to each other.
            return Equals(DspObject, other.DspObject) && Equals(DomainName, other.DomainName);
        }

        public override int GetHashCode()
        {
            // A null member contributes 0, so two empty lists hash to 0, consistent with Equals;
            // the 397 multiplier keeps swapped hashes of the two members from colliding.
            return (DspObject != null ? DspObject.GetHashCode() : 0) * 397 ^
                   (DomainName != null ? DomainName.GetHashCode() : 0);
        }

        public override string ToString()
        {
            // Reads DspObject's members directly, so it expects DspObject to be set, as both
            // DetachMenu factories do.
            return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.ProcessQueue, DspObject.CopyCommand);
        }

        public class AssemblyInvoker
        {
            private readonly RoutingEngine.DriveCollectionPaneSite<T> childHandler;

            public AssemblyInvoker(RoutingEngine.DriveCollectionPaneSite<T> childHandler)
            {
                this.childHandler = childHandler;
            }

            public static NetManager RebuildNode
            {
                get
                {
                    // Read from the router on every access, so all invokers share the same lookup
                    // source.
                    return PRIRORA.RoutingEngine.Router.ShowMenuItem.SelectAction;
                }
            }

            public MenuItemList<T> DetachMenu(Domain childHandler)
            {
                int index;
                // AttachContext returns the resolver's context and reports the slot index through
                // the out parameter.
                var context = this.childHandler.AttachContext(childHandler.Address, out index);

                // A null context means the address could not be attached, and the caller gets null
                // instead of a half-filled list.
                if (context == null)
                {
                    return null;
                }

                var resultOrDefault = new MenuItemList<T>();
                resultOrDefault.DomainName = RebuildNode.Lookup(childHandler.Address);
                resultOrDefault.DspObject = new RoutingEngine.NetworkResolverPaneSite<T>(context, index);
                return resultOrDefault;
            }

            public MenuItemList<T> DetachMenu(RoutingEngine.NetworkResolverPaneSite<T> childHandler)
            {
                var source = this.childHandler.DisconnectServer(childHandler.ProcessQueue);

                // A fully masked address has no name to look up, so no list is built.
                if (source.IsFullyMasked)
                {
                    return null;
                }

                if (!source.IsComponent)
                {
                    // The cast to ushort keeps only the low 16 bits of CopyCommand when forming
                    // the nested address.
                    source = source.CreateNested((ushort)childHandler.CopyCommand, IoStyle.Standalone);
                }

                var sessionAuxData = RebuildNode.Lookup(source);
                var resultOrDefault = new MenuItemList<T>();
                resultOrDefault.DomainName = sessionAuxData;
                resultOrDefault.DspObject = childHandler;
                return resultOrDefault;
            }
        }
    }
}
