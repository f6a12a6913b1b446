/*
 * Keeps the mic gain range from MicGainRangeAttribute but lowers the initial value by 10 dB.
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
    public class MicGainCompensationRangeAttribute : MicGainRangeAttribute {
        
        public override System.Nullable<float> InitialValue {
            get {
                // base.InitialValue is MicGain.InitialValueDecibels (35 dB), so the result is 25
                // dB. A null base value would stay null through the lifted subtraction.
                float? initialValueDb = base.InitialValue; //capture
                const float delta = 10.0f;
                return initialValueDb - delta;
            }
        }
    }
}
