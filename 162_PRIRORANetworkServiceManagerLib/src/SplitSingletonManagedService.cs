/*
 * Builds one SingletonManagedService per binding, keyed by the binding's scheme, and all of them
 * host the same service object and share the synchronization context. Two bindings with the same
 * scheme make Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace PRIRORA.NetworkServiceManagerLib
{
    public class SplitSingletonManagedService : SplitManagedService
    {
        public SplitSingletonManagedService(
            Type serviceType,
            object service,
            IEnumerable<Binding> bindings,
            SynchronizationContext synchronizationContext)
        {
            foreach (var binding in bindings)
            {
                m_managedServices.Add(binding.Scheme, new SingletonManagedService(serviceType,
                                                                                  service,
                                                                                  new [] { binding },
                                                                                  synchronizationContext));
            }
        }
    }
}
