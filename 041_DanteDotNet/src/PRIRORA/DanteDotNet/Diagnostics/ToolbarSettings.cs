/*
 * Immutable pair of a receive channel and a subscription with value equality, so instances holding
 * equal components compare and hash alike.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ToolbarSettings<T0, T1>
    {
        public ToolbarSettings(T0 rxChannel, T1 subscription)
        {
            this.rxChannel = rxChannel;
            this.subscription = subscription;
        }

        public T0 rxChannel { get; }
        public T1 subscription { get; }

        public override bool Equals(object value)
        {
            var other = value as ToolbarSettings<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(rxChannel, other.rxChannel)
                && EqualityComparer<T1>.Default.Equals(subscription, other.subscription);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply-and-add wrap on overflow instead of throwing. Mixing
                // in each component's hash in order makes pairs with swapped values unlikely to
                // collide.
                return (-1538211788 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(rxChannel)) * -1521134295
                    + EqualityComparer<T1>.Default.GetHashCode(subscription);
            }
        }

        public override string ToString()
        {
            // A null component shows as empty text inside the literal braces.
            return string.Format(null, "{{ rxChannel = {0}, subscription = {1} }}", rxChannel?.ToString(), subscription?.ToString());
        }
    }
}
