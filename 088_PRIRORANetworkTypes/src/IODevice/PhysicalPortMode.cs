using System.ComponentModel;

namespace PRIRORA.NetworkTypes.IODevice
{
    /// <summary>
    /// One of the settings allowed by the port mode DIP switch bank on the physical port panel.
    /// </summary>
    public enum PhysicalPortMode
    {
        /// <summary>
        /// Unset, or not present.
        /// </summary>
        [Description("Not Set")]
        None,

        /// <summary>
        /// Blacklight-capable device.
        /// </summary>
        [Description("Blacklight II")]
        Blacklight,

        /// <summary>
        /// X-Light-capable device.
        /// </summary>
        [Description("X-Light")]
        XLight
    }
}
