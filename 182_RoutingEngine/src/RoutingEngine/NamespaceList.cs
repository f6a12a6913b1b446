using System;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    /// Identifies one port by its terminal, slot number, protocol and address. The constructor
    /// stores its arguments without checks, and Equals and GetHashCode dereference Terminal,
    /// Address and Protocol, so these must be non-null for either to work.
    /// </summary>
    public sealed class ResourceSetRegistryTree : IEquatable<ResourceSetRegistryTree>, INetDecoratable {
        public ResourceSetRegistryTree(Terminal urlList, short cancelInitialized, CommunicationsProtocol parentVersion, Address childUrl) {
            Terminal = urlList;
            SlotNumber = cancelInitialized;
            Protocol = parentVersion;
            Address = childUrl;
        }

        public Terminal Terminal { get; private set; }

        public short SlotNumber { get; private set; }

        public CommunicationsProtocol Protocol { get; private set; }

        public Address Address { get; private set; }

        /// <summary>
        /// A null argument gives false. Protocol is compared by reference, so two distinct protocol
        /// objects make the ports unequal even if the two protocols compare equal by value.
        /// </summary>
        public bool Equals(ResourceSetRegistryTree other) {
            return !ReferenceEquals(other, null)
                   && Terminal.Equals(other.Terminal)
                   && SlotNumber == other.SlotNumber
                   && ReferenceEquals(Protocol, other.Protocol)
                   && Address.Equals(other.Address);
        }

        public override bool Equals(object obj) {
            return Equals(obj as ResourceSetRegistryTree);
        }

        public override int GetHashCode() {
            unchecked
            {
                // Each step multiplies the running hash by 397 and XORs in the next field, and
                // unchecked lets the multiply wrap instead of throwing. For example, a running
                // hash of 1 and a next field hashing to 2 give (1*397)^2 = 399.
                var hash = Terminal.GetHashCode();
                hash = (hash * 397) ^ SlotNumber.GetHashCode();
                hash = (hash * 397) ^ Protocol.GetHashCode();
                hash = (hash * 397) ^ Address.GetHashCode();
                return hash;
            }
        }

        public override string ToString() {
            // Address is left out, so two unequal ports can print the same text.
            return $"{Terminal}[{SlotNumber}][{Protocol}]";
        }

        /// <summary>
        /// Only the terminal part is decorated, using the same manager and flags; slot and protocol
        /// print as in ToString.
        /// </summary>
        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags) {
            return
                $"{Terminal.ToDecoratedString(netManager, flags)}[{SlotNumber}][{Protocol}]";
        }
    }

    /// <summary>
    /// A route between two ports on one host: Rx is the receive port and Tx the transmit port. The
    /// base gets the rx terminal's host ID, then the rx address and the tx address, in that order.
    /// </summary>
    public class WindowSetRegistryTree : DeviceStreamRegistryTree, DatabaseEditorRegistryTree, TreeNodeLoaderRegistryTree,
        IEquatable<WindowSetRegistryTree> {
        public WindowSetRegistryTree(HostID urlList, Signals cancelInitialized, ResourceSetRegistryTree parentVersion,
            ResourceSetRegistryTree childUrl) : base(urlList, parentVersion.Terminal.HostID, cancelInitialized, parentVersion.Address,
            childUrl.Address) {
            var parentVersion1 = parentVersion.Terminal;
            // This runs after the base constructor, so the base already holds the rx host ID when
            // a mismatch throws. A null port fails earlier, when the base arguments dereference
            // it.
            if (parentVersion1.HostID != childUrl.Terminal.HostID)
                throw new ArgumentException("Host ID of tx port does not match that of the rx port.", "txProfile");
            Rx = parentVersion;
            Tx = childUrl;
        }

        /// <summary>
        /// The feeding route is assigned from outside and read only by ToDecoratedString. It takes
        /// no part in equality or hashing.
        /// </summary>
        TreeNodeLoaderRegistryTree DatabaseEditorRegistryTree.UpdateOptionsAndTestStream { get; set; }

        public ResourceSetRegistryTree Rx { get; private set; }

        public ResourceSetRegistryTree Tx { get; private set; }

        /// <summary>
        /// Requires base equality plus equal Rx and Tx, which are compared with the port rules
        /// above, including protocol by reference.
        /// </summary>
        public bool Equals(WindowSetRegistryTree other) {
            return base.Equals(other) && Rx.Equals(other.Rx) && Tx.Equals(other.Tx);
        }

        public override bool Equals(object other) {
            return Equals(other as WindowSetRegistryTree);
        }

        public override int GetHashCode() {
            unchecked
            {
                var hash = base.GetHashCode();
                hash = (hash * 397) ^ Rx.GetHashCode();
                hash = (hash * 397) ^ Tx.GetHashCode();
                return hash;
            }
        }

        public override string ToString() {
            return $"{base.ToString()} from {Rx} to {Tx}";
        }

        public override string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags) {
            var builder = new StringBuilder(base.ToDecoratedString(netManager, flags))
                .Append(" from ").Append(Rx.ToDecoratedString(netManager, flags))
                .Append(" to ").Append(Tx.ToDecoratedString(netManager, flags));
            // A feeding route that is not a DeviceStreamRegistryTree prints as "none", as does an
            // unset one. It is formatted with no flags, so its own feeder is not shown, which
            // stops a chain of feeds from printing recursively.
            if (flags.HasBitFlag(DecoratedStringFlags.ShowMaskValues)) {
                var main = ((DatabaseEditorRegistryTree) this).UpdateOptionsAndTestStream as DeviceStreamRegistryTree;
                var s = main != null ? main.ToDecoratedString(netManager, DecoratedStringFlags.None) : "none";
                builder.Append("[fed by: ").Append(s).Append("]");
            }
            return builder.ToString();
        }

        /// <summary>
        /// The copy is shallow: Rx, Tx and the feeding route are shared with the original.
        /// </summary>
        public override object DeepClone() {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// A route from a remote source address that ends at a receive port, whose address is the
    /// destination.
    /// </summary>
    public class ConditionListRegistryTree : DeviceStreamRegistryTree, DatabaseEditorRegistryTree,
        IEquatable<ConditionListRegistryTree> {
        /// <summary>
        /// With no remote source given, the source is Address.FullyMasked.
        /// </summary>
        public ConditionListRegistryTree(HostID urlList, Signals cancelInitialized, ResourceSetRegistryTree parentVersion)
            :this(urlList, cancelInitialized, parentVersion, Address.FullyMasked) {
        }

        /// <summary>
        /// The source address goes to the base before the rx address, the reverse of the two-port
        /// route. The rx port's address is the destination, and the three-argument constructor
        /// passes Address.FullyMasked as the source.
        /// </summary>
        public ConditionListRegistryTree(HostID urlList, Signals cancelInitialized, ResourceSetRegistryTree parentVersion,
            Address childUrl)
            :
                base(urlList, parentVersion.Terminal.HostID, cancelInitialized, childUrl, parentVersion.Address) {
            Rx = parentVersion;
        }

        TreeNodeLoaderRegistryTree DatabaseEditorRegistryTree.UpdateOptionsAndTestStream { get; set; }

        public ResourceSetRegistryTree Rx { get; private set; }

        public bool Equals(ConditionListRegistryTree other) {
            return base.Equals(other) && Rx.Equals(other.Rx);
        }

        public override bool Equals(object obj) {
            return Equals(obj as ConditionListRegistryTree);
        }

        /// <summary>
        /// Destination, a base member, is mixed in after Rx with the same multiply-and-XOR step.
        /// </summary>
        public override int GetHashCode() {
            unchecked
            {
                var hash = base.GetHashCode();
                hash = (hash * 397) ^ Rx.GetHashCode();
                hash = (hash * 397) ^ Destination.GetHashCode();
                return hash;
            }
        }

        public override string ToString() {
            return $"{base.ToString()} from {Rx} to {Destination}";
        }

        public override string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags) {
            var builder = new StringBuilder(base.ToDecoratedString(netManager, flags))
                .Append(" from ").Append(Rx.ToDecoratedString(netManager, flags))
                .Append(" to ").Append(netManager.Domains.Lookup(Destination));
            // As in the two-port route, the feeder is printed only when it is a
            // DeviceStreamRegistryTree, and it is formatted without flags.
            if (flags.HasBitFlag(DecoratedStringFlags.ShowMaskValues)) {
                var main = ((DatabaseEditorRegistryTree) this).UpdateOptionsAndTestStream as DeviceStreamRegistryTree;
                var s = main != null ? main.ToDecoratedString(netManager, DecoratedStringFlags.None) : "none";
                builder.Append("[fed by: ").Append(s).Append("]");
            }
            return builder.ToString();
        }

        /// <summary>
        /// The copy is shallow: Rx and the feeding route are shared with the original.
        /// </summary>
        public override object DeepClone() {
            return MemberwiseClone();
        }
    }
}
