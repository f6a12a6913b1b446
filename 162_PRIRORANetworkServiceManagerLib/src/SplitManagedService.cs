/*
 * Groups several ManagedService objects keyed by scheme and forwards the open, fault-detail and
 * endpoint-behaviour calls to each of them in turn. With no entries every call does nothing; an
 * exception from one service ends the loop before the remaining services are reached.
 */
using System.Collections.Generic;
using System.ServiceModel.Channels;

namespace PRIRORA.NetworkServiceManagerLib
{
    public class SplitManagedService
    {
        /// <summary>
        /// Derived constructors fill this, and Dictionary.Add there throws on a repeated scheme.
        /// </summary>
        protected readonly Dictionary<string, ManagedService> m_managedServices = new Dictionary<string, ManagedService>();

        public void OpenService()
        {
            foreach (var managedService in m_managedServices)
            {
                managedService.Value.OpenService();
            }
        }

        public void IncludeExceptionDetailsInFaults()
        {
            foreach (var managedService in m_managedServices)
            {
                managedService.Value.IncludeExceptionDetailsInFaults();
            }
        }

        public void AddOptionalEndpointBehaviour(System.ServiceModel.Description.IEndpointBehavior optionalEndpointBehavior)
        {
            foreach (var managedService in m_managedServices)
            {
                managedService.Value.AddOptionalEndpointBehaviour(optionalEndpointBehavior);
            }
        }
    }
}
