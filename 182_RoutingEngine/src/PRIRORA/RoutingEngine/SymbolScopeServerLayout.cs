/*
 * Describes a stream attached to a receive endpoint. The endpoint's address becomes the
 * destination, and the source defaults to Address.FullyMasked. It privately holds a bound context
 * through RegistryServerLayout.ListFile. DeploymentEditorServerLayout sets that context on first
 * use and clears it when usage ends or a start fails. With HasRoute, the decorated string shows
 * the stream feeding this one. Equality adds Rx to the base's, and hashing mixes in both Rx and
 * Destination.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    public class SymbolScopeServerLayout
      : DiskSetServerLayout, RegistryServerLayout, IEquatable<SymbolScopeServerLayout>
    {
        public SymbolScopeServerLayout([NotNull] HostID nodeId, [NotNull] Signals signals,
            [NotNull] DialogSerializerServerLayout endpoint)
            : this(nodeId, signals, endpoint, Address.FullyMasked)
        {
        }

        public SymbolScopeServerLayout([NotNull] HostID nodeId, [NotNull] Signals signals,
            [NotNull] DialogSerializerServerLayout endpoint, Address source)
            : base(nodeId, endpoint.Terminal.HostID, signals, source, endpoint.Address)
        {
            Rx = endpoint;
        }

        /// <summary>
        /// Explicit implementation, so the binding is reachable only through a RegistryServerLayout
        /// cast, as ToDecoratedString does.
        /// </summary>
        ContextStackServerLayout RegistryServerLayout.ListFile
        {
            get => boundContext;
            set => boundContext = value;
        }
        private ContextStackServerLayout boundContext;

        [NotNull]
        public DialogSerializerServerLayout Rx
        {
            get => rx;
            private set => rx = value;
        }
        private DialogSerializerServerLayout rx;

        public bool Equals(SymbolScopeServerLayout other)
        {
            // Equal only if the base fields and the Rx endpoint both match.
            return base.Equals(other) && Rx.Equals(other.Rx);
        }

        public override bool Equals([CanBeNull] object obj)
        {
            return Equals(obj as SymbolScopeServerLayout);
        }

        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();
            hashCode = hashCode*397 ^ Rx.GetHashCode();
            // Each step multiplies by 397 and XORs in the next part: base, then Rx, then
            // Destination.
            hashCode = hashCode*397 ^ Destination.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return $" {base.ToString()} from {Rx} to {Destination}";
        }

        public override string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            var sb = new StringBuilder(base.ToDecoratedString(netManager, flags))
                .Append(" from ")
                .Append(Rx.ToDecoratedString(netManager, flags))
                .Append(" to ")
                .Append(netManager.Domains.Lookup(Destination));

            if (flags.HasBitFlag(DecoratedStringFlags.HasRoute))
            {
                // A null context, or one that is not a DiskSetServerLayout, is shown as "none".
                var ds = ((RegistryServerLayout)this).ListFile as DiskSetServerLayout;
                // The feeding stream is rendered with only IsReference, not the caller's flags, so
                // its own route is not printed in turn.
                var s = ds != null ? ds.ToDecoratedString(netManager, DecoratedStringFlags.IsReference) : "none";

                sb.Append("[fed by: ").Append(s).Append("]");
            }

            return sb.ToString();
        }

        public override object DeepClone()
        {
            // The copy is shallow, so the clone shares Rx and stays bound to the same context as
            // the original.
            return MemberwiseClone();
        }

    }
}
