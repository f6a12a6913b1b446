/*
 * Defines physical hardware models numbered implicitly from Unknown = 0 to DUPLICATE = 18, each
 * with a Description label.
 */
using System.ComponentModel;
using System.Reflection;

namespace PRIRORA.NetworkTypes
{
    [Obfuscation(Exclude = true)]
    public enum PhysicalModel
    {
        /// <summary>
        /// Members are not in name order, since L350 (10) to L650 (13) follow TempestRack; new
        /// members must go at the end to keep existing values.
        /// </summary>
        [Description("Unknown")]
        Unknown,
        [Description("L100")]
        L100,
        [Description("L200")]
        L200,
        [Description("L300")]
        L300,
        /// <summary>
        /// One member covers both L500 and L500 Plus, as its Description shows.
        /// </summary>
        [Description("L500 / L500Plus")]
        L500L500Plus,
        [Description("Live Expander")]
        LiveExpander,
        [Description("Tempest PC")]
        TempestPC,
        [Description("T500")]
        T500,
        [Description("Ts300")]
        Ts300,
        [Description("Tempest Control Rack")]
        TempestRack,
        [Description("L350")]
        L350,
        [Description("L550")]
        L550,
        [Description("L450")]
        L450,
        [Description("L650")]
        L650,
        [Description("Oracle Desktop")]
        OracleDesktop,
        [Description("Oracle")]
        Oracle,
        [Description("Odyssey")]
        Odyssey,
        [Description("Ts400")]
        Ts400,
        [Description("Duplicate")]
        DUPLICATE,
    }
}
