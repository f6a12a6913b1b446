/*
 * Builds a one-entry integer set from the size of MicGain.PadAmountDecibels, so -30 gives 30, and
 * reports the first entry as the default.
 */
using System;
using System.Linq;
using PRIRORA.WelveZo;

namespace PRIRORA.SB_32_24.Annotations
{
    public sealed class MicGainPadAmountAttribute : IntegerSetAttribute
    {
        public MicGainPadAmountAttribute() : base((int)Math.Abs(MicGain.PadAmountDecibels))
        {
        }

        public override int? DefaultInt => Ints.FirstOrDefault();
    }
}
