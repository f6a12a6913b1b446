/*
 * A shared IProvidesDeviceFactory export that reads the DeviceFactory from the imported processor
 * once, at construction, and returns that same instance on every later request.
 */
using System.ComponentModel.Composition;

using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Shared access to the <see cref="DeviceFactory" /> of the routing <see cref="IProvidesProcessor">processor</see>.
    /// </summary>
    [Export(typeof (IProvidesDeviceFactory))]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal sealed class DeviceFactoryProvider : IProvidesDeviceFactory
    {
        private readonly DeviceFactory _deviceFactory;

        /// <summary>
        /// Ctor.
        /// </summary>
        [ImportingConstructor]
        private DeviceFactoryProvider( [Import] IProvidesProcessor processor )
        {
			// Reading this in the constructor means processor.Processor must already be available
			// when this part is composed.
			_deviceFactory = processor.Processor.DeviceFactory;
		}

        #region IProvidesDeviceFactory Members

        DeviceFactory IProvidesDeviceFactory.DeviceFactory
        {
            get { return _deviceFactory; }
        }

        #endregion
    }
}
