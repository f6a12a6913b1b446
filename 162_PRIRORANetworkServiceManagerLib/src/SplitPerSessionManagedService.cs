/*
 * Builds one PerSessionManagedService per binding or scheme, each with a single endpoint, so each
 * transport gets its own host object. For example, schemes net.tcp and net.pipe give two entries
 * keyed by those names, and a repeated scheme throws.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PRIRORA.NetworkServiceManagerLib
{
    public class SplitPerSessionManagedService : SplitManagedService
    {
        public SplitPerSessionManagedService(
            Type serviceType,
            Type serviceContractType,
            IEnumerable<Binding> bindings)
        {
            foreach (var binding in bindings)
            {
                m_managedServices.Add(binding.Scheme, new PerSessionManagedService(serviceType, serviceContractType, new[] { binding }));
            }
        }

        public SplitPerSessionManagedService(
            Type serviceType,
            Type serviceContractType,
            IEnumerable<string> schemes)
        {
            foreach (var scheme in schemes)
            {
                m_managedServices.Add(scheme, new PerSessionManagedService(serviceType, serviceContractType, new [] { scheme }));
            }
        }
    }
}
