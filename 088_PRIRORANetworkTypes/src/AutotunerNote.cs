/*
 * Names the twelve pitch classes from C (0) to B (11) in semitone order. Sharps use a Sharp suffix
 * in the identifier because # cannot appear there, and Description shows the # form.
 */
using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum AutotunerNote
    {
        [Description("C")]
        C,
        [Description("C#")]
        CSharp,
        [Description("D")]
        D,
        [Description("D#")]
        DSharp,
        [Description("E")]
        E,
        [Description("F")]
        F,
        [Description("F#")]
        FSharp,
        [Description("G")]
        G,
        [Description("G#")]
        GSharp,
        [Description("A")]
        A,
        [Description("A#")]
        ASharp,
        [Description("B")]
        B,
    }
}
