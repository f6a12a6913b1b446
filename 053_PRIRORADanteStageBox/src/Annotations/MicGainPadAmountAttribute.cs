/*
 * Exposes the mic pad amount as a one-value integer set, using its magnitude so -20 dB becomes 20.
 */
using System;
using System.Linq;

using PRIRORA.WelveZo;

namespace PRIRORA.DanteStageBox.Annotations
{
    public sealed class MicGainPadAmountAttribute : IntegerSetAttribute
    {
        public MicGainPadAmountAttribute()
            : base(new[] { (int)Math.Abs(MicGain.PadAmountDecibels) })
        {
        }

        /// <summary>
        /// The default is the first and only entry, 20.
        /// </summary>
        public override int? DefaultInt => this.Ints.FirstOrDefault();
    }
}
