/*
 * Immutable pair that holds a port range and one of its ports. ForceCommand.ForceAll creates one
 * for each port so that a failure can be reported with both numbers. Equality and hashing use the
 * default comparers of T0 and T1, so equal pairs always hash alike. ToString gives "{ portRange =
 * a, port = b }".
 */
using System;
using System.Diagnostics;

namespace BulkIO
{
    internal sealed class QueueService<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 second;
        [DebuggerHidden]
        public QueueService(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 portRange
        {
            get { return first; }
        }

        public T1 port
        {
            get { return second; }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("{ ");
            // A null member adds nothing after its label, because StringBuilder.Append(object)
            // skips null.
            sb.Append("portRange = "); sb.Append(this.first);
            sb.Append(", ");
            sb.Append("port = "); sb.Append(this.second);
            sb.Append(" }");
            return sb.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Null, other types and other generic arguments all fail the as cast and compare
            // unequal.
            QueueService<T0, T1> o = value as QueueService<T0, T1>;
            return o != null
                   && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, o.first)
                   && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, o.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The multiply-and-add folds in the first member, then the second, so swapping them
            // gives a different hash; in an unchecked context the arithmetic wraps.
            var hash = -1582670107;
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
            return hash;
        }
    }
}
