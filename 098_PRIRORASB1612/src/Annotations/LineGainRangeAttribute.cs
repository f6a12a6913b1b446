/*
 * A decibel-range attribute for line gain. InitialValue reports LineGain.InitialValueDecibels (0
 * dB), and BuildRange returns a new DecibelRange from LineGain.MinimumDecibels to MaximumDecibels
 * (-28 to 6 dB) on each call.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.WelveZo.Annotations;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_16_12.Annotations {
    //support range attribute
    [ExcludeFromCodeCoverage]
    [AttributeUsage(ApplyTo.ParameterOrField)]
    public class LineGainRangeAttribute : DecibelRangeAttribute {
        public override System.Nullable<float> InitialValue {
            get { return LineGain.InitialValueDecibels; }
        }

        public override DecibelRange BuildRange() {
            return new DecibelRange { LowerLimitDecibels = LineGain.MinimumDecibels, UpperLimitDecibels = LineGain.MaximumDecibels };
        }
    }
}
