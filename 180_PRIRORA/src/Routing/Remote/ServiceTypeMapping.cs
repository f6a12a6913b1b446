/*
 * Exposes its type arguments as a mapping; constraints require a class implementing a contract
 * assignable to IService.
 */
using PRIRORA.Routing.Remote;
using System;

namespace PRIRORA.Routing.Remote
{
    public class ServiceTypeMapping<TImplementation, TContract> : IServiceTypeMapping where TImplementation : class, TContract where TContract : IService
    {
        Type IServiceTypeMapping.ImplementationType => typeof(TImplementation);
        Type IServiceTypeMapping.ContractType => typeof(TContract);
    }
}
