/*
 * Singleton checker that treats a detected Dante device as a Live Dante Expansion when its
 * classification equals the shared classification instance.
 */
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.LiveDanteExpansion.Driver
{
	public sealed class LiveDanteExpansionDeviceChecker : IChecksDetectedDevices
	{
		/// <summary>
		/// The constructor is private, so the static instance is the only one.
		/// </summary>
		private LiveDanteExpansionDeviceChecker()
		{
		}
		private static readonly LiveDanteExpansionDeviceChecker instance = new LiveDanteExpansionDeviceChecker();
		public static LiveDanteExpansionDeviceChecker Instance
		{
			get
			{
				return instance;
			}
		}

		public bool CheckDevice(DanteDeviceDriver danteDevice)
		{
			return LiveDanteExpansionDeviceClassification.Instance.Equals(danteDevice.Classification);
		}
	}
}
