/*
 * A decibel-range attribute for mic gain. InitialValue reports 35 dB, and BuildRange returns a new
 * 2 to 46 dB range from the MicGain constants. MicGainCompensationRangeAttribute derives from this
 * class, so changes here also move the compensation point's range and initial value.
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
    public class MicGainRangeAttribute : DecibelRangeAttribute {
        public override System.Nullable<float> InitialValue {
            get { return MicGain.InitialValueDecibels; }
        }

        public override DecibelRange BuildRange() {
            return new DecibelRange { LowerLimitDecibels = MicGain.MinimumDecibels, UpperLimitDecibels = MicGain.MaximumDecibels };
        }

    }
}
