/*
 * Exported as a shared TextFileQueue part, it runs each imported IControlsIndexedDevice component
 * over the devices hosted by each given port driver. For every port driver it passes index 0 and
 * then 1, calling each component once per index.
 */
namespace BulkIO.GenericControl
{
	using System.Collections.Generic;
	using System.ComponentModel.Composition;

	using PRIRORA.BulkIO;
	using PRIRORA.BulkIO.GenericControl;
	using PRIRORA.IODevice;
	using PRIRORA.UtilsLib.Composition;

	[Export(typeof(TextFileQueue))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class AddinProvider : InitComponentImporter<IControlsIndexedDevice>, TextFileQueue
	{
		private const int colorInstance = 2;

		public AddinProvider()
		{
		}
		
		void BulkIO.GenericControl.TextFileQueue.SplitMemoryAndDisconnectNetwork(IEnumerable<MainDspCorePrimaryMadiPortDriver> portDrivers)
		{
			foreach (MainDspCorePrimaryMadiPortDriver portDriver in portDrivers)
			{
				// The cast requires the port driver's host to be a DevicesHost; any other host
				// type throws InvalidCastException here.
				var indexedDevices = ((DevicesHost)portDriver.DevicesHost).HostedDevices;
				for (int i = 0; i < colorInstance; ++i)
				{
					foreach (IControlsIndexedDevice component in this.Components)
					{
						component.ProcessDeviceIndexOnPort(portDriver, indexedDevices, i);
					}
				}
			}
		}
	}
}
