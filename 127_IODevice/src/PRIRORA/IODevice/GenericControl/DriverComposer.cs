/*
 * Registers the factories for the classification, online and name components with the shared
 * registry in a single call.
 */
namespace PRIRORA.IODevice.GenericControl
{
    public static class DriverComposer
    {
        public static void ComposeDriver()
        {
            DeviceControlComponentFactoryRegistry.Instance.RegisterFactories(
                new DeviceClassificationAssignerFunction.Factory(),
                new DeviceIsOnlineAssignerFunction.Factory(),
                new DeviceNameAssignerFunction.Factory());
        }
    }
}
