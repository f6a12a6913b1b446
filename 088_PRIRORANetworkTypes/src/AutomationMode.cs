/*
 * Lists automation modes. Invalid is 0, so a default value is Invalid, and MixEnd through Safe
 * take 1 to 6. Description holds the spaced display text, such as Mix End.
 */
using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum AutomationMode : int
    {
        [Description("Invalid")]
        Invalid = 0,

        [Description("Mix End")]
        MixEnd,

        [Description("Snap")]
        Snap,

        [Description("Rollback")]
        Rollback,

        [Description("Mix Fill")]
        MixFill,

        [Description("Section Fill")]
        SectionFill,

        [Description("Safe")]
        Safe
    }
}
