using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace BulkIO.GenericControl {
	/// <summary>
	/// Common import/export attribute for initializing components from the DSP core.
	/// </summary>
	[Export(typeof(IComponentInitComposition))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class IndexedDeviceInitComposition : InitComponentImporter<IControlsIndexedDevice>, IComponentInitComposition {

		#region Constants

		/// <summary>
		/// Number of ports per redundancy pairing.
		/// </summary>
		private const int PortsPerRedundancyPair = 2;

		#endregion

		#region IComponentInitComposition Interface

		/// <summary>
		/// Initialize components based on the input ports from the DSP core.
		/// </summary>
		/// <param name="ports">Primary MADI port drivers from the DSP core.</param>
		void IComponentInitComposition.InitComponents(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports) {
			// Each primary port is visited once and each component is given both slots of its
			// redundancy pair.
			foreach (MainDspCorePrimaryMadiPortDriver priPort in ports) {
				DeviceCollection hosted = ((DevicesHost)priPort.DevicesHost).HostedDevices;
				// kk runs over 0 and 1, one pass per port in the pair, so a component sees each
				// host twice.
				for (int kk = 0; kk < PortsPerRedundancyPair; kk++) {
					foreach (IControlsIndexedDevice component in base.Components) {
						component.ProcessDeviceIndexOnPort(priPort, hosted, kk);
					}
				}
			}
		}
		#endregion
	}
}
