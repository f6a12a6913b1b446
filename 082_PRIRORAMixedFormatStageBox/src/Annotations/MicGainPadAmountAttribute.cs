/*
 * Integer set built from the mic pad amount: Math.Abs(-30) converts to 30. The default is the
 * first entry of Ints.
 */
using System;
using System.Linq;
using PRIRORA.WelveZo;

namespace PRIRORA.MixedFormatStageBox.Annotations
{
	public sealed class MicGainPadAmountAttribute : IntegerSetAttribute
	{
		public MicGainPadAmountAttribute () : base (Convert.ToInt32 (Math.Abs (MicGain.PadAmountDecibels))) { }

		public override int? DefaultInt => Ints.FirstOrDefault ();
	}
}
