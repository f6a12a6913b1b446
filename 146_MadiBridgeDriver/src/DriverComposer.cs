using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MadiBridge.Driver
{
	/// <summary>
	/// Functions for set up and composition of driver functionality.
	/// </summary>
	public static class DriverComposer
	{
		/// <summary>
		/// Registers the parameter factory lookups of the MADI bridge parameter ids and the factory of
		/// its driver.
		/// </summary>
		public static void ComposeDriver()
		{
			ParameterFactoryRepository.Instance.RegisterParameterFactoryLookups(
				new DeviceParameterFactoryLookup(),
				new GpiInputParameterFactoryLookup(),
				new GpiOutputParameterFactoryLookup(),
				new DiagnosticEventParameterFactoryLookup());

			GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(
				new MadiBridgeDeviceDriverFactory(new MadiBridgeDeviceClassification()));
		}
	}
}
