/*
 * Supplies two parameter annotations. One is a gain range from 0 to 51 decibels that starts at 24.
 * The other spells boolean states as "on" and "off".
 */
using System;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.ANI22.Annotations {
    public class InputGainRangeAttribute : DecibelRangeAttribute {
        /// <summary>
        /// The initial value of 24 falls inside the 0 to 51 range built below.
        /// </summary>
        public override Nullable<Single> InitialValue => 24;
        public InputGainRangeAttribute() {}

        public override DecibelRange BuildRange() => new DecibelRange() {
            LowerLimitDecibels = 0,
            UpperLimitDecibels = 51
        };
    }

    public class StandardBoolStateValuesAttribute : StringBoolStateValuesAttribute {
        public StandardBoolStateValuesAttribute() : base("on", "off") {}
    }
}
