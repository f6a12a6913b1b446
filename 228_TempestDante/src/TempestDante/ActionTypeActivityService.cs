/*
 * Exposes, as one shared MEF part, the DeviceFactory of the Processor supplied by the imported
 * IProvidesProcessor.
 */
namespace PRIRORA.TempestDante
{
    using System.ComponentModel.Composition;
    using PRIRORA.DanteDotNet.Routing;

    [Export(typeof (IProvidesDeviceFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ActionTypeActivityService : IProvidesDeviceFactory
    {
        private readonly DeviceFactory deviceFactory;

        [ImportingConstructor]
        private ActionTypeActivityService([Import] IProvidesProcessor processorProvider)
        {
            // The factory is read once here, so this service keeps returning the factory the
            // processor had at construction time.
            deviceFactory = processorProvider.Processor.DeviceFactory;
        }

        DeviceFactory IProvidesDeviceFactory.DeviceFactory
        {
            get { return deviceFactory; }
        }
    }
}
