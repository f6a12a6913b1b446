/*
 * Selects one of three numbered DAW instances, or None, which has a ProtoEnum name instead of a
 * Description label.
 */
namespace PRIRORA.NetworkTypes {
    using ProtoBuf;
    using System.ComponentModel;

    public enum ConfiguredDawInstance
    {
        [ProtoEnum(Name = "ConfiguredDawInstance_None")]
        None = 0,
        [Description("DAW 1")]
        Daw1 = 1,
        [Description("DAW 2")]
        Daw2 = 2,
        [Description("DAW 3")]
        Daw3 = 3
    }
}
