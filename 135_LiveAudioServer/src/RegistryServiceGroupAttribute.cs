/*
 * Exported environment configuration with fixed answers: metering is always disabled and the
 * controller is always heavyweight.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
	[Export(typeof(ISpecifiesEnvironmentConfiguration))]
	internal sealed class RegistryServiceGroupAttribute : ISpecifiesEnvironmentConfiguration
	{
		public bool MeteringIsEnabled
		{
			get { return false; }
		}

		public bool HeavyweightController
		{
			get { return true; }
		}
	}
}
