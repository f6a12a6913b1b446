/*
 * Holds an immutable pair of values, rxChannel and subscriptionRequest, with value-based equality,
 * hashing and text output. Both fields are set once in the constructor and read through the
 * properties. Two pairs whose members are equal therefore compare equal and give the same hash.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ToolbarSerializer<TFirst, TSecond>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TFirst rxChannelField;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TSecond subscriptionRequestField;

        [DebuggerHidden]
        public ToolbarSerializer(TFirst rxChannel, TSecond subscriptionRequest)
        {
            this.rxChannelField = rxChannel;
            this.subscriptionRequestField = subscriptionRequest;
        }

        public TFirst rxChannel
        {
            get { return this.rxChannelField; }
        }

        public TSecond subscriptionRequest
        {
            get { return this.subscriptionRequestField; }
        }

        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            // Only an instance of exactly this closed generic type can be equal, and the default
            // comparers treat two null members as equal.
            var other = obj as ToolbarSerializer<TFirst, TSecond>;
            return other != null &&
                   EqualityComparer<TFirst>.Default.Equals(this.rxChannelField, other.rxChannelField) &&
                   EqualityComparer<TSecond>.Default.Equals(this.subscriptionRequestField, other.subscriptionRequestField);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines the two member hashes with a fixed seed and multiplier, so equal pairs
            // always hash alike; a null member contributes 0.
            return (unchecked(1847793579*-1521134295) + EqualityComparer<TFirst>.Default.GetHashCode(rxChannelField))*-1521134295 +
                   EqualityComparer<TSecond>.Default.GetHashCode(subscriptionRequestField);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literal braces, giving text such as { rxChannel = 3,
            // subscriptionRequest = 5 }.
            return string.Format("{{ rxChannel = {0}, subscriptionRequest = {1} }}", rxChannelField, subscriptionRequestField);
        }
    }
}
