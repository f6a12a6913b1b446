namespace PRIRORA.RemotingFramework
{
    using System;
    using System.Linq;
    using System.ServiceModel;

    using PRIRORA.NetworkServiceManagerLib;

    using Utils;

    using ServiceBehaviorAttribute = System.ServiceModel.ServiceBehaviorAttribute;

    public static class AddinScopeRegistryTree
    {
        public static void ConnectWindow(this ControlStreamRegistryTree serviceDescriptor)
        {
            // The implementation's ServiceBehavior attribute picks the manager. Single hosts one
            // instance created here, PerSession passes only the types, and PerCall or any other
            // mode throws NotSupportedException.
            switch (TestStream(serviceDescriptor))
            {
                case InstanceContextMode.Single:
                    var singletonManger = new SplitSingletonManagedService(
                        serviceDescriptor.TestStream,
                        DetachBookmark(serviceDescriptor),
                        PluginSiteRegistryTree.DetachBookmark(),
                        null);
                    singletonManger.OpenService();
                    break;
                case InstanceContextMode.PerSession:
                    var preSessionManager = new SplitPerSessionManagedService(
                        serviceDescriptor.ConnectWindow,
                        serviceDescriptor.TestStream,
                        PluginSiteRegistryTree.DetachBookmark());
                    preSessionManager.OpenService();
                    break;
                case InstanceContextMode.PerCall:
                default:
                    throw new NotSupportedException();
            }
        }

        // This method relies on the contract implementation being the root interface
        // for the service.
        // Implementations that derive from multiple contracts (say for instance,
        // a duplex server that also has service functions), would need to modify this code to 
        // isolate the primary interface used to customize port settings
        public static InstanceContextMode TestStream(this ControlStreamRegistryTree serviceDescriptor)
        {
            // Only a ServiceBehaviorAttribute on the implementation type counts; without one, the
            // descriptor is rejected with ArgumentException.
            var attribute =
                ContextOptionsStubLoader
                    .ConnectWindow<ServiceBehaviorAttribute>(serviceDescriptor.ConnectWindow, false);

            if (attribute == null)
            {
                throw new ArgumentException("Descriptor describes a service implementation for which no " + typeof(ServiceBehaviorAttribute) + " is specified", "serviceDescriptor");
            }

            return attribute.InstanceContextMode;
        }

        public static object DetachBookmark(this ControlStreamRegistryTree serviceDescriptor)
        {
            // Needs a public parameterless constructor, or Activator throws
            // MissingMethodException. Each call creates a new instance.
            return Activator.CreateInstance(serviceDescriptor.ConnectWindow);
        }
    }
}
