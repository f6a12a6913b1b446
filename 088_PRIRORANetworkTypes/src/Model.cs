using System.ComponentModel;
using System.Reflection;

namespace PRIRORA.NetworkTypes
{
    [Obfuscation(Exclude = true)]
    public enum Model
    {
        [Description("Unknown")]
        Unknown,
        [Description("L300")]
        L300,
        [Description("L500")]
        L500,
        [Description("L500 Plus")]
        L500Plus,
        [Description("L200")]
        L200,
        [Description("S500/T80")]
        T500,
        [Description("S500/T25")]
        T500_T25,
        [Description("S300/T25")]
        T300_T25,
        [Description("S300/T80")]
        T300_T80,
        [Description("TCR/T25")]
        TCR_T25,
        [Description("TCR/T80")]
        TCR_T80,
        [Description("L100")]
        L100,
        [Description("L550")]
        L550,
        [Description("L350")]
        L350,
        [Description("S500/TE1")]
        T500_TE1,
        [Description("S500/TE2")]
        T500_TE2,
        [Description("S300/TE1")]
        T300_TE1,
        [Description("S300/TE2")]
        T300_TE2,
        [Description("TCR/TE1")]
        TCR_TE1,
        [Description("TCR/TE2")]
        TCR_TE2,
        [Description("L100 Plus")]
        L100Plus,
        [Description("L200 Plus")]
        L200Plus,
        [Description("L350 Plus")]
        L350Plus,
        [Description("L550 Plus")]
        L550Plus,
        [Description("L450")]
        L450,
        [Description("L650")]
        L650,
        [Description("Oracle")]
        Oracle,
        /// <summary>
        /// The Broadcast members show only the control-surface suffix, for example "T80", with no
        /// rack prefix.
        /// </summary>
        [Description("T80")]
        BroadcastT80,
        [Description("T25")]
        BroadcastT25,
        [Description("TE1")]
        BroadcastTE1,
        [Description("TE2")]
        BroadcastTE2,
        [Description("VTE1")]
        BroadcastVTE1,
        [Description("VTE2")]
        BroadcastVTE2,
        /// <summary>
        /// L350PlusE is the last of the consoles the code gives values for.
        /// </summary>
        [Description("L350 Plus E")]
        L350PlusE,
        // The models below are named only by 193's MADI and Blacklight set-up lists and 253's MADI
        // buffer cards (L44 to L20SE with the MADI cards of the L450, the Blacklight ports of the
        // L100; the MADI devices named "MADI"); no file shows their values.
        [Description("L44")]
        L44,
        [Description("L86")]
        L86,
        [Description("L111")]
        L111,
        [Description("L112")]
        L112,
        [Description("L20SE")]
        L20SE,
        Stagebox_MADI_Receiver,
        Stagebox_MADI_Transmitter,
        MADI_Bridge,
        MADI_Bridge_Redundant,
        MADI_Stagebox,
        MADI_Stagebox_Redundant,
        MADI_Router,
        MADI_Router_Redundant,
        MADI_Interface,
    }
}
