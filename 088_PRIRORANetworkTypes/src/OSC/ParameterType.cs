/*
 * Parameter kinds, each with a display label; None is explicitly 0, and the rest run from 1 to 10
 * in the order written.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes.OSC
{
    public enum ParameterType
    {
        [Description("None")]
        None = 0,

        /// <summary>
        /// The label differs from the member name here, since Real is shown as Fader, so ToString()
        /// does not match the displayed text.
        /// </summary>
        [Description("Fader")]
        Real,

        [Description("Toggle Switch")]
        ToggleSwitch,

        [Description("Integer")]
        IntegerParameter, // 'NamedParameter' is reserved in enum

        [Description("Text")]
        StringParameter,

        [Description("Push Switch")]
        PushSwitch,

        [Description("Bounded integer straight through parameter")]
        BoundedIntegerStraightThroughParameter,

        [Description("Bounded real straight through parameter")]
        BoundedRealStraightThroughParameter,

        /// <summary>
        /// Bitfield, HexValue and SoftKeyBitfield take the last three values, 8 to 10.
        /// </summary>
        [Description("Bitfield")]
        Bitfield,

        [Description("Hex value")]
        HexValue,

        [Description("Soft key bitfield")]
        SoftKeyBitfield
    }
}
