/*
 * An integer-set attribute whose only allowed value is the pad size as a positive integer:
 * Math.Abs(-30) cast to int gives 30. DefaultInt returns the first entry in the set, which is 30.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.SB_16_12.Annotations {
    [ExcludeFromCodeCoverage]
    [AttributeUsage(ApplyTo.ParameterOrField)]
    public sealed class MicGainPadAmountAttribute : IntegerSetAttribute {
        public MicGainPadAmountAttribute()
            : base(new[] { (int)Math.Abs(MicGain.PadAmountDecibels) }) {}

        public override int? DefaultInt {
            get { return this.Ints.FirstOrDefault(); }
        }
    }
}
