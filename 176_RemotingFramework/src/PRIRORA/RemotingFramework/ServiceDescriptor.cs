using System;
using System.ServiceModel;

using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Helper to build and open a remote service which may only be a fraction of the complete service host
    /// </summary>
    /// <typeparam name="TService">Service type</typeparam>
    /// <typeparam name="TServiceContract">Service contract type</typeparam>
    public class ServiceDescriptor<TService, TServiceContract> : IDescribesService
        where TService : class, TServiceContract
    {
        static ServiceDescriptor()
        {
        }

        Type IDescribesService.ServiceType
        {
            get
            {
                return typeof(TService);
            }
        }

        Type IDescribesService.ServiceContractType
        {
            get
            {
                return typeof(TServiceContract);
            }
        }
    }

    /// <summary>
    /// Extension methods to the <see cref="IDescribesService" /> interface.
    /// </summary>
    public static class ServiceDescriptorExtensions
    {
        /// <summary>
        /// Build the managed service and open it for communication
        /// </summary>
        public static void BuildAndOpenManagedService(this IDescribesService serviceDescriptor)
        {
            PriroraAssert.Assert(serviceDescriptor != null, "serviceDescriptor is null");

            switch (serviceDescriptor.GetServiceInstanceContextMode())
            {
                case InstanceContextMode.PerSession:
                    // Per-session services get the type, so the host creates instances itself;
                    // singletons get one instance built here.
                    new SplitPerSessionManagedService(serviceDescriptor.ServiceType, serviceDescriptor.ServiceContractType, ServiceBindingsBuilder.BuildBindings()).OpenService();
                    break;

                case InstanceContextMode.Single:
                    // CreateInstanceOfService needs a public parameterless constructor on the
                    // service type.
                    new SplitSingletonManagedService(serviceDescriptor.ServiceContractType, serviceDescriptor.CreateInstanceOfService(), ServiceBindingsBuilder.BuildBindings(), null).OpenService();
                    break;

                // PerCall and any other mode are rejected.
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the instance context mode of the service by inspection of its service behavior attribute.
        /// </summary>
        public static InstanceContextMode GetServiceInstanceContextMode(this IDescribesService serviceDescriptor)
        {
            PriroraAssert.Assert(serviceDescriptor != null, "serviceDescriptor is null");

            // Only the attribute on the type itself counts; one inherited from a base class is
            // ignored.
            var attribute = AttributeHelpers.GetAttribute<ServiceBehaviorAttribute>(serviceDescriptor.ServiceType, false);

            if (attribute == null)
            {
                throw new ArgumentException("Descriptor describes a service implementation for which no " + typeof(ServiceBehaviorAttribute) + " is specified", "serviceDescriptor");
            }

            return attribute.InstanceContextMode;
        }

        /// <summary>
        /// Invokes the service type's default constructor.
        /// </summary>
        public static object CreateInstanceOfService(this IDescribesService serviceDescriptor)
        {
            PriroraAssert.Assert(serviceDescriptor != null, "serviceDescriptor is null");

            return Activator.CreateInstance(serviceDescriptor.ServiceType);
        }
    }
}
