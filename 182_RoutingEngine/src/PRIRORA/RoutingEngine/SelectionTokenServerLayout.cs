/*
 * Describes a stream attached to a transmit endpoint. The endpoint's address becomes the stream's
 * source, and the destination defaults to Address.FullyMasked. The node ID and the endpoint
 * terminal's HostID go to the base. Equality and hashing extend the base's with Tx. It implements
 * ContextStackServerLayout, so DeploymentEditorServerLayout can bind it as another stream's
 * context.
 */
using System;
using JetBrains.Annotations;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    public class SelectionTokenServerLayout : DiskSetServerLayout, ContextStackServerLayout, IEquatable<SelectionTokenServerLayout>
    {
        public SelectionTokenServerLayout([NotNull] HostID nodeId, [NotNull] Signals signals,
            [NotNull] DialogSerializerServerLayout endpoint)
            : this(nodeId, signals, endpoint, Address.FullyMasked)
        {
        }

        public SelectionTokenServerLayout([NotNull] HostID nodeId, [NotNull] Signals signals,
            [NotNull] DialogSerializerServerLayout endpoint, Address destination)
            : base(nodeId, endpoint.Terminal.HostID, signals, endpoint.Address, destination)
        {
            // Tx is set only here, through the private setter, so it never changes after
            // construction.
            Tx = endpoint;
        }

        [NotNull]
        public DialogSerializerServerLayout Tx
        {
            get => tx;
            private set => tx = value;
        }
        private DialogSerializerServerLayout tx;

        public bool Equals(SelectionTokenServerLayout other)
        {
            // Two tokens are equal only if the base fields and the endpoints both match.
            return base.Equals(other) && Tx.Equals(other.Tx);
        }

        public override bool Equals([CanBeNull] object obj)
        {
            return Equals(obj as SelectionTokenServerLayout);
        }

        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();
            // The base hash is multiplied by 397 and then XORed with Tx's hash, so equal tokens
            // hash alike.
            hashCode = hashCode*397 ^ Tx.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return $" {base.ToString()} from {Source} to {Tx}";
        }

        public override string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            var flow = base.ToDecoratedString(netManager, flags);
            // The source is shown by its domain name from netManager rather than as a raw address.
            var domainName = netManager.Domains.Lookup(Source);

            return $"{flow} from {domainName} to {Tx.ToDecoratedString(netManager, flags)}";
        }

        public override object DeepClone()
        {
            // The copy is shallow, so the clone shares the same Tx instance.
            return MemberwiseClone();
        }

    }
}
