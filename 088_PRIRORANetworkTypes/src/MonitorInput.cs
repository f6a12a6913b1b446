/*
 * Defines monitor inputs numbered implicitly: MainA to MainD take 0–3 and Ext1 to Ext4 take 4–7.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum MonitorInput
    {
        /// <summary>
        /// Description labels put a space between the group name and its letter or number.
        /// </summary>
        [Description("Main A")]
        MainA,
        [Description("Main B")]
        MainB,
        [Description("Main C")]
        MainC,
        [Description("Main D")]
        MainD,
        [Description("Ext 1")]
        Ext1,
        [Description("Ext 2")]
        Ext2,
        [Description("Ext 3")]
        Ext3,
        [Description("Ext 4")]
        Ext4
    }
}
