/*
 * A single read-only parameter for a GPIO input: its state, mapped to GpiState.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.MixedFormatStageBox.Annotations;

namespace PRIRORA.MixedFormatStageBox
{
	[InitialVersionFeature]
	public enum GpioInputParameterId
	{
		[ParameterId (ParameterId.GpiState)]
		[ReadOnly (true)]
		State = 0,
	}
}
