/*
 * Wraps a WCF ServiceHost around one existing service object, so every call on every endpoint
 * reaches that same instance. InitService follows the same sequence as the per-session variant:
 * base pre-init, base addresses from m_addressesAndBindings, one endpoint per address and binding
 * for m_serviceType, the optional endpoint behaviour, then base post-init.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using PRIRORA.Severity;

namespace PRIRORA.NetworkServiceManagerLib
{
    public class SingletonManagedService : ManagedService
    {
        /// <summary>
        /// The contract type used for every endpoint and reported as ServiceTypeName.
        /// </summary>
        private readonly Type m_serviceType;
        private readonly object m_service;

        public SingletonManagedService( Type serviceType,
            object service,
            IEnumerable<string> schemes)
        {
            m_serviceType = serviceType;
            m_service = service;
            CommonConstruct(schemes, null, null);
        }

        public SingletonManagedService(Type serviceType,
            object service,
            IEnumerable<Binding> bindings,
            SynchronizationContext synchronizationContext)
        {
            m_serviceType = serviceType;
            m_service = service;
            CommonConstruct(null, bindings, synchronizationContext);
        }

        public static bool ObjectIsValidImplementationOfServiceContract(object serviceImplementation,
            Type serviceContractType)
        {
            // GetInterfaces includes interfaces inherited through base classes and other
            // interfaces, so an indirect implementation also counts; a null implementation throws.
            return serviceImplementation.GetType().GetInterfaces().Contains(serviceContractType);
        }

        protected override void InitService()
        {
            CommonPreServiceHostInit();

            Uri[] addresses = (from adressAndBinding in m_addressesAndBindings
                               select adressAndBinding.Address).ToArray();

            // When WCF hosts an instance, the service class must be configured for single instance
            // context mode.
            m_serviceHost = new ServiceHost(m_service, addresses);

            s_trace.TraceEvent(TraceEventType.Verbose, 0,
                               "SingletonManagedService for service type {0}", m_serviceType);

            foreach (AddressAndBinding addressAndBinding in m_addressesAndBindings)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0,
                                   "  Adding endpoint address {0} binding {1}", addressAndBinding.Address,
                                   addressAndBinding.Binding);
                var se = m_serviceHost.AddServiceEndpoint(m_serviceType, addressAndBinding.Binding,
                                                              addressAndBinding.Address);

                if (m_optionalEndpointBehavior != null)
                {
                    se.Behaviors.Add(m_optionalEndpointBehavior);
                }
            }

            CommonPostServiceHostInit();
        } // InitService

        /// <summary>
        /// NetworkServiceManager matches this name for port-change events and for Restart command
        /// lookups.
        /// </summary>
        public override string ServiceTypeName => m_serviceType.ToString();
    }
}
