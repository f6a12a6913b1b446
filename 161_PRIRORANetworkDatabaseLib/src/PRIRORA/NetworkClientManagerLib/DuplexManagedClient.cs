using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.NetworkClientManagerLib
{
    /// <summary>
    /// A client of a duplex service: the service's calls back arrive at the callback handler. The
    /// behaviour replacer, when given, replaces the serializer of the contract's operations.
    /// </summary>
    public class DuplexManagedClient<T, TCallback> : ManagedClient where T : class, IKeepAlive where TCallback : class
    {
        public DuplexManagedClient(TCallback callbackHandler, Uri address, OperationBehaviorReplacer behaviorReplacer = null, params Binding[] bindings)
            : base(address)
        {
            var factory = new DuplexChannelFactory<T>(new InstanceContext(callbackHandler), SelectBinding(address, bindings), new EndpointAddress(address));
            behaviorReplacer?.ReplaceOperationContractBehavior(factory.Endpoint.Contract);
            Client = Connect(factory, factory.CreateChannel);
        }

        public T Client { get; }
    }
}
