/*
 * Pairs a NetworkInvokerRegistryTree<T> with the DomainName looked up for its address, and
 * compares pairs by both values. The nested ImageScope builds these pairs from a
 * ToolbarFactoryRegistryTree<T> in one of two ways: from a Domain, whose address is resolved to an
 * item and leg, or from an existing object, whose path is resolved to an address. Both ways look
 * up the name through the tree's UnregisterEditor manager and return null when resolution finds
 * nothing.
 */
using System;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace DspIO
{
    internal class ConfigDictionary<T> : IEquatable<ConfigDictionary<T>> where T : class, ImageTypeRegistryTree {
        private NetworkInvokerRegistryTree<T> urlList;
        private DomainName cancelInitialized;

        public ConfigDictionary() {
        }

        public NetworkInvokerRegistryTree<T> DspObject {
            get {
                return urlList;
            }
            private set {
                urlList = value;
            }
        }

        public DomainName DomainName {
            get {
                return cancelInitialized;
            }
            private set {
                cancelInitialized = value;
            }
        }
        public override bool Equals(object obj) {
            return Equals(obj as ConfigDictionary<T>);
        }
        public bool Equals(ConfigDictionary<T> other) {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The static object.Equals treats two null fields as equal.
            return Equals(DspObject, other.DspObject) && Equals(DomainName, other.DomainName);
        }
        public override int GetHashCode() {
            unchecked {
                // Multiplying by 397 and XOR-ing combines both hashes, a null field contributes 0,
                // and unchecked lets the product wrap instead of throwing.
                return ((DspObject != null ? DspObject.GetHashCode() : 0)*397) ^ (DomainName != null ? DomainName.GetHashCode() : 0);
            }
        }
        public override string ToString() {
            // Reads DspObject members directly, so it expects DspObject to be set, as it is on
            // instances returned by ImageScope.
            return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.SortPathAndTestStream,
                DspObject.CheckConditionAndTestStream);
        }
        public class ImageScope {
            private readonly
                ToolbarFactoryRegistryTree<T> urlList;
            public ImageScope(ToolbarFactoryRegistryTree<T> urlList) {
                this.urlList = urlList;
            }
            public DomainsManager TestStream {
                get {
                    return urlList.UnregisterEditor;
                }
            }

            public ConfigDictionary<T> DetachBookmark(Domain urlList) {
                int leg;
                // SortForm yields the item and reports its leg through the out parameter, and a
                // null item means no match.
                var item = this.urlList.SortForm(urlList.Address, out leg);
                if (item == null) return null;
                var result = new ConfigDictionary<T>();

            result.DomainName = TestStream.Lookup(urlList.Address);
                result.DspObject = new NetworkInvokerRegistryTree<T>(item, leg);
                return result;
            }
            public ConfigDictionary<T> DetachBookmark(NetworkInvokerRegistryTree<T> urlList) {
                var address = this.urlList.DisconnectDialog(urlList.SortPathAndTestStream);
                // A fully masked address has nothing to look up.
                if (address.IsFullyMasked) return null;
                // A non-component address is first extended with the object's leg, and the ushort
                // cast keeps only its low 16 bits.
                if (!address.IsComponent) {
                    address = address.CreateNested((ushort) urlList.CheckConditionAndTestStream, RoutingAssignerArgs.IoStyle.Unset);
                }
                var domainName = TestStream.Lookup(address);
                var result = new ConfigDictionary<T>();
                result.DomainName = domainName;
                result.DspObject = urlList;
                return result;
            }
        }
    }
}
