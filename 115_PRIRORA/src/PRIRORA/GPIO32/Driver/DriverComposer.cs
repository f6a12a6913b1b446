namespace PRIRORA.GPIO32.Driver
{
	using global::PRIRORA.TempestDante.IODevice.Construction;

	/// <summary>
	/// Composer for the GPIO32 driver.
	/// </summary>
	public static class DriverComposer
	{
		/// <summary>
		/// Composes the device driver.
		/// </summary>
		public static void ComposeDriver()
		{
			// Register driver
			GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(new DeviceDriver.DeviceDriverFactory(new DeviceClassification()));
		}
	}
}
