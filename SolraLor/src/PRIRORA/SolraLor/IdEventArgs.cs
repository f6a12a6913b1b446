using System;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Tells of a change to the entity with the given id; what changed is read from the entity.
    /// </summary>
    public class IdEventArgs<T> : EventArgs
    {
        public IdEventArgs(T id)
        {
            Id = id;
        }

        public T Id { get; private set; }
    }
}
