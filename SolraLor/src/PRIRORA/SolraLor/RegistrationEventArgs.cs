using System;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Tells of an item registered with, or deregistered from, one of the network's registries.
    /// </summary>
    public class RegistrationEventArgs<T> : EventArgs
    {
        public RegistrationEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }
}
