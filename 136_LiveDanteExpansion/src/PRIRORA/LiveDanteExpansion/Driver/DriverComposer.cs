/*
 * Registers the Live Dante Expansion driver factory, built with the shared classification, in the
 * global Dante driver registry.
 */
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.LiveDanteExpansion.Driver
{
	public class DriverComposer
	{

		public static void ComposeDriver()
		{

			GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(new LiveDanteExpansionDeviceDriverFactory(LiveDanteExpansionDeviceClassification.Instance));
		}
	}
}
