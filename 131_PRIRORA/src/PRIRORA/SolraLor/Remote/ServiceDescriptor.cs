namespace PRIRORA.SolraLor.Remote
{
    using System;

    /// <summary>
    /// Describes a service exposed by a remote server.
    /// </summary>
    /// <typeparam name="TService">
    /// The type of the service accessed.
    /// </typeparam>
    /// <typeparam name="TServiceContract">
    /// The <see cref="System.ServiceModel.ServiceContractAttribute"/>-decorated interface which must be supported by the service.
    /// </typeparam>
    public class ServiceDescriptor<TService, TServiceContract> : IDescribesService
        where TService : class, TServiceContract
    {
        /// <summary>
        /// Gets an object describing the type of service this descriptor describes.
        /// </summary>
        Type IDescribesService.ServiceType => typeof(TService);

        /// <summary>
        /// Gets an object describing the type of service contract this descriptor describes.
        /// </summary>
        Type IDescribesService.ServiceContractType => typeof(TServiceContract);
    }
}
