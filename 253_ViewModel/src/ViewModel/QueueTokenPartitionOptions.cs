/*
 * Immutable pair exposed as n and i, with field-by-field equality through the default comparers,
 * an order-sensitive hash from its own seed, and text such as "{ n = 2, i = 0 }" for the values 2
 * and 0.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    internal sealed class QueueTokenPartitionOptions<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeSession;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 parentLock;

        [DebuggerHidden]
        public QueueTokenPartitionOptions(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }

        public T0 n => activeSession;

        public T1 i => parentLock;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Only another instance with the same type arguments can be equal; a null field
            // matches a null field.
            return value is QueueTokenPartitionOptions<T0, T1> queueTokenPartitionOptions && EqualityComparer<T0>.Default.Equals(activeSession, queueTokenPartitionOptions.activeSession) && EqualityComparer<T1>.Default.Equals(parentLock, queueTokenPartitionOptions.parentLock);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Equal pairs always give equal hashes, so the type works as a dictionary key.
            return (unchecked(-304081485 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeSession)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(parentLock);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return $"{{ n = {activeSession}, i = {parentLock} }}";
        }
    }
}
