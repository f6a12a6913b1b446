/*
 * Optical or coax digital I/O medium, with Description labels and prefixed ProtoEnum names;
 * Optical is zero.
 */
namespace PRIRORA.NetworkTypes {
    using ProtoBuf;
    using System.ComponentModel;

    public enum DigitalIOMedium {
        [Description("Optical")]
        [ProtoEnum(Name = "DigitalIOMedium_Optical")]
        Optical = 0,
        [Description("Coax")]
        [ProtoEnum(Name = "DigitalIOMedium_Coax")]
        Coax = 1,
    }
}
