/*
 * Represents a device-stream registry entry tied to a parent resource-set tree, which it keeps in
 * Tx and from which it takes the base host and address. Equality, hashing and both string forms
 * combine the base entry with Tx, so two entries match only when their Tx values also match.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    public class TeltanexTypeRegistryTree
        : DeviceStreamRegistryTree, TreeNodeLoaderRegistryTree, IEquatable<TeltanexTypeRegistryTree>
    {
        /// <summary>
        /// Uses Address.FullyMasked as the child address when none is given.
        /// </summary>
        public TeltanexTypeRegistryTree(HostID urlList, Signals cancelInitialized, ResourceSetRegistryTree parentVersion)
            : this(urlList, cancelInitialized, parentVersion, Address.FullyMasked)
        {
        }

        /// <summary>
        /// The base receives the parent's terminal host ID and address, so the parent must already
        /// have a Terminal.
        /// </summary>
        public TeltanexTypeRegistryTree(HostID urlList, Signals cancelInitialized, ResourceSetRegistryTree parentVersion, Address childUrl)
            : base(urlList, parentVersion.Terminal.HostID, cancelInitialized, parentVersion.Address, childUrl)
        {
            Tx = parentVersion;
        }

        public ResourceSetRegistryTree Tx { get; private set; }

        public bool Equals(TeltanexTypeRegistryTree other)
        {
            return
                base.Equals((DeviceStreamRegistryTree)other)
                && Tx.Equals(other.Tx);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TeltanexTypeRegistryTree);
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            // Multiplying by the odd number 397 before the XOR keeps equal base and Tx hashes from
            // cancelling to zero.
            hash = (hash * 397) ^ Tx.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return string.Format("{0} from {1} to {2}", base.ToString(), Source, Tx);
        }

        public override string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            string superString = base.ToDecoratedString(netManager, flags);
            // Source is shown by its domain name, looked up in the manager's domain table.
            DomainName sourceName = netManager.Domains.Lookup(Source);

            return string.Format("{0} from {1} to {2}", superString, sourceName, Tx.ToDecoratedString(netManager, flags));
        }

        // ReSharper disable once RedundantOverriddenMember
        public override object DeepClone()
        {
            // MemberwiseClone makes a shallow copy, so the clone shares the same Tx object.
            return MemberwiseClone();
        }

    }
}
