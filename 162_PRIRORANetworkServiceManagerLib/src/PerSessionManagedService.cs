/*
 * Wraps a WCF ServiceHost built from a service type rather than an instance, so WCF creates the
 * service objects. InitService runs the base class's pre-init step and uses the addresses in
 * m_addressesAndBindings as base addresses. It then adds one endpoint per address and binding for
 * the contract type, attaches any optional endpoint behaviour, and runs the post-init step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.Severity;

namespace PRIRORA.NetworkServiceManagerLib
{
    public class PerSessionManagedService : ManagedService
    {
        private readonly Type m_serviceType;
        private readonly Type m_serviceContractType;

        /// <summary>
        /// The default schemes are net.tcp and net.pipe.
        /// </summary>
        public PerSessionManagedService(Type serviceType, Type serviceContractType)
            : this(serviceType, serviceContractType, new string[] { Uri.UriSchemeNetTcp, Uri.UriSchemeNetPipe })
        {
        }

        public PerSessionManagedService(Type serviceType,
            Type serviceContractType,
            IEnumerable<string> schemes)
        {
            m_serviceType = serviceType;
            m_serviceContractType = serviceContractType;
            // Passes schemes or bindings to CommonConstruct with null for the other, and no
            // synchronization context.
            CommonConstruct(schemes, null, null);
        }

        public PerSessionManagedService(
            Type serviceType,
            Type serviceContractType,
            IEnumerable<Binding> bindings)
        {
            m_serviceType = serviceType;
            m_serviceContractType = serviceContractType;
            CommonConstruct(null, bindings, null);
        }

        protected override void InitService()
        {
            CommonPreServiceHostInit();

            Uri[] addresses = (from addressAndBinding in m_addressesAndBindings
                               select addressAndBinding.Address).ToArray();

            m_serviceHost = new ServiceHost(m_serviceType, addresses);

            s_trace.TraceEvent(TraceEventType.Verbose, 0, "PerSessionManagedService for service type {0}",
                               m_serviceType);

            foreach (AddressAndBinding addressAndBinding in m_addressesAndBindings)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "  Adding endpoint address {0} binding {1}",
                                   addressAndBinding.Address, addressAndBinding.Binding);
                // The endpoint is exposed under the contract type, not the implementation type.
                var se = m_serviceHost.AddServiceEndpoint(m_serviceContractType,
                                                              addressAndBinding.Binding,
                                                              addressAndBinding.Address);

                if (m_optionalEndpointBehavior != null)
                {
                    se.Behaviors.Add(m_optionalEndpointBehavior);
                }
            }

            CommonPostServiceHostInit();
        } // InitService

        /// <summary>
        /// The contract type's full name is what NetworkServiceManager matches against port-change
        /// events and the Restart command.
        /// </summary>
        public override string ServiceTypeName => m_serviceContractType.ToString();
    }
}
