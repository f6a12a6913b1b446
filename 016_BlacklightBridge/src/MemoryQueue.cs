namespace Blacklight.Bridge
{
    using System.ComponentModel.Composition;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;

    /// <summary>
    /// See <see cref="DeviceConfigReapplier"/>.
    /// Configures the local devices without regard to change in configuration at the 
    /// remote domain. It only updates the local configured devices. 
    /// </summary>
    /// <seealso cref="PRIRORA.DualDomainRouting.DeviceConfigReapplier" />
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MemoryQueue : DeviceConfigReapplier
    {
        /// <summary>
        /// The base class receives the node builder along with the shared driver lookup, so this
        /// part adds no behaviour of its own and only fixes those two dependencies for composition.
        /// </summary>
        [ImportingConstructor]
        public MemoryQueue(StreamingNodeBuilder outputCollection)
            : base(outputCollection, DeviceDriverLookup.Instance)
        {
        }
    }
}
