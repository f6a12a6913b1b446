/*
 * Immutable pair of routingChannel and channelDriver compared by value, so pairs built separately
 * from equal channel and driver values are interchangeable as keys.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class MenuEventArgsMethodTree<T0, T1>
    {
        public T0 routingChannel { get; }
        public T1 channelDriver { get; }

        public MenuEventArgsMethodTree(T0 routingChannel, T1 channelDriver)
        {
            this.routingChannel = routingChannel;
            this.channelDriver = channelDriver;
        }

        public override bool Equals(object value)
        {
            return value is MenuEventArgsMethodTree<T0, T1> t &&
                   EqualityComparer<T0>.Default.Equals(routingChannel, t.routingChannel) &&
                   EqualityComparer<T1>.Default.Equals(channelDriver, t.channelDriver);
        }

        public override int GetHashCode()
        {
            // Swapping the two members changes the hash, because the first member is multiplied by
            // the constant once more than the second.
            return ((unchecked(1491576540 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(routingChannel)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(channelDriver);
        }

        public override string ToString()
        {
            // For members 3 and null the text is { routingChannel = 3, channelDriver = }.
            return string.Format("{{ routingChannel = {0}, channelDriver = {1} }}", routingChannel?.ToString(), channelDriver?.ToString());
        }
    }
}
