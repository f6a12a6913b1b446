/*
 * Makes the processor's DeviceFactory available to MEF importers under IProvidesDeviceFactory, as
 * a single shared instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante
{
    //Opportunistically use this importable component to force construction of the dependency ahead of time
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesDeviceFactory))]
    internal sealed class StoreSiteBuilderType : IProvidesDeviceFactory
    {
        private readonly DeviceFactory deviceFactory;

        [ImportingConstructor]
        private StoreSiteBuilderType([Import] IProvidesProcessor processorProvider)
        {
            // The factory is read once during composition and cached. Composing this part
            // therefore requires the processor provider and its processor to exist.
            this.deviceFactory = processorProvider.Processor.DeviceFactory;
        }
        DeviceFactory IProvidesDeviceFactory.DeviceFactory
        {
            get
            {
                return deviceFactory;
            }
        }
    }

}
