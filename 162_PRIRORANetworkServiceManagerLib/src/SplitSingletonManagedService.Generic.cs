/*
 * Typed front for SplitSingletonManagedService that passes typeof(T) as the contract type for
 * every per-binding host.
 */
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.Threading;

namespace PRIRORA.NetworkServiceManagerLib
{
    public class SplitSingletonManagedService<T> : SplitSingletonManagedService
    {
        public SplitSingletonManagedService(
            T service,
            IEnumerable<Binding> bindings,
            SynchronizationContext synchronizationContext)
            : base(typeof(T), service, bindings, synchronizationContext)
        {
        }
    }
}
