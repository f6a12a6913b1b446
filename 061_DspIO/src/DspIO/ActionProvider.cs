/*
 * Defines an abstract input-side connection that formats its own diagnostic text, and an immutable
 * pair of a GroupService and an ActionEventArgs. Two pairs are equal when both members are equal.
 */
namespace DspIO
{
    using System;

    public abstract class ActionProvider : PaneContext
    {
        /// <summary>
        /// Shown by ToString as the "in route" value once connected. The setter is open to derived
        /// types and to this assembly.
        /// </summary>
        public abstract int DisconnectAspect { get; protected internal set; }

        public abstract bool QuoteReference();

        protected ActionProvider(int connIdx)
            : base(connIdx)
        {
        }

        public override string ToString()
        {
            // The UID prefix is always written. When InsertSymbol is false, only "[DISCONNECTED]"
            // follows, so with AttachNode 7 the result is "CoreInput [UID: 7] [DISCONNECTED]".
            var str = string.Format("CoreInput [UID: {0}] ", AttachNode);
            if (!InsertSymbol)
            {
                return str + "[DISCONNECTED]";
            }

            return str + string.Format("[conn idx: {0}] [in route: {1}]", CheckMenuItem, DisconnectAspect);
        }
    }

    /// <summary>
    /// Equals and GetHashCode both go through the members' own Equals and GetHashCode. Two pairs
    /// holding equal but distinct objects therefore compare equal and hash alike.
    /// </summary>
    public sealed class TeltanexProvider : IEquatable<TeltanexProvider>
    {
        private readonly GroupService input;
        private readonly ActionEventArgs output;

        public TeltanexProvider(GroupService input, ActionEventArgs output)
        {
            this.input = input;
            this.output = output;
        }

        public GroupService SearchPartition
        {
            get { return input; }
        }

        public ActionEventArgs DeployIcon
        {
            get { return output; }
        }

        public bool Equals(TeltanexProvider other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Using the static object.Equals lets either member be null, and two null members
            // count as equal.
            return Equals(input, other.input) && Equals(output, other.output);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return obj is TeltanexProvider && Equals((TeltanexProvider) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The 397 multiplier spreads the input hash before the XOR, so swapped pairs hash
                // differently. A null member hashes as zero, matching Equals, which accepts nulls.
                return ((input != null ? input.GetHashCode() : 0)*397) ^ (output != null ? output.GetHashCode() : 0);
            }
        }
    }
}
