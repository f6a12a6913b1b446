/*
 * Lets code in this assembly set the inherited sample rate.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
	internal class PackageScope : SampleRateStatus
	{
		internal void TestEmulator(SampleRate sampleRate)
		{
			base.SampleRate = sampleRate;
		}
	}
}
