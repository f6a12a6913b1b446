/*
 * Typed wrapper over SingletonManagedService that uses typeof(T) as the endpoint contract, so T
 * should be the contract type and service an instance implementing it; without explicit schemes it
 * uses net.tcp and net.pipe.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.NetworkServiceManagerLib
{
    public class SingletonManagedService<T> : SingletonManagedService
    {
        public SingletonManagedService(
            T service)
            : this(service, new string[] { Uri.UriSchemeNetTcp, Uri.UriSchemeNetPipe })
        {
        }

        public SingletonManagedService(
            T service,
            IEnumerable<string> schemes)
            : base(typeof(T), service, schemes)
        {
        }

        public SingletonManagedService(
            T service,
            IEnumerable<System.ServiceModel.Channels.Binding> bindings,
            SynchronizationContext synchronizationContext = null)
            : base(typeof(T), service, bindings, synchronizationContext)
        {
        }
    }
}
