using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante 
{
    /// <summary>
    /// Implementation of the <see cref="IProvidesDeviceFactory" /> interface.
    /// </summary>
    [Export(typeof (IProvidesDeviceFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    sealed class ViewTreeMemoryResolver : IProvidesDeviceFactory {
        readonly PRIRORA.DanteDotNet.Routing.DeviceFactory deviceFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewTreeMemoryResolver"/> class.
        /// </summary>
        /// <param name="processor">
        /// Supplies the processor whose device factory is provided.
        /// </param>
        [ImportingConstructor]
        ViewTreeMemoryResolver([Import] IProvidesProcessor processor) {
            // The factory is read once when the part is composed. Because the part is shared,
            // every importer gets that same instance.
            deviceFactory = processor.Processor.DeviceFactory;}

        #region IProvidesDeviceFactory Members

        /// <summary>
        /// Gets the device factory provided by this class.
        /// </summary>
        /// <seealso cref="IProvidesDeviceFactory.DeviceFactory"/>
        PRIRORA.DanteDotNet.Routing.DeviceFactory IProvidesDeviceFactory.DeviceFactory {
            get { return deviceFactory;}}

        #endregion
    }
}
