/*
 * Extension method: every sound card variant except D120 counts as 020.
 */
namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
	public static class DspSoundCardHardwareVariantHelpers
	{
		public static bool Is020HardwareVariant(this DspSoundCardHardwareVariant hwVar)
		{
			return hwVar != DspSoundCardHardwareVariant.D120;
		}
	}
}
