using PRIRORA.DanteDotNet.ConMon;


namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Handles setting a device driver's device profile on a metering client
	/// which is associated with a DanteDevice.
	/// </summary>
	internal interface IDeviceMeteringProfileIntegrator
	{
		/// <summary>
		/// Configure a metering client for each known device profile.
		/// </summary>
		void ConfigureMeterClient(Client meterClient);
	}
}
