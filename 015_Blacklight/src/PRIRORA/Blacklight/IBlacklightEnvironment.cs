/*
 * Supplies the sample-rate status that the Blacklight layout and TDM code read.
 */
using PRIRORA.IODevice;

namespace PRIRORA.Blacklight
{
	internal
	interface
	IBlacklightEnvironment
	{
		SampleRateStatus
		SampleRateStatus
		{
			get;
		}
	}
	
}
