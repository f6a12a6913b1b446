using System.ComponentModel;

namespace PRIRORA.NetworkTypes.IODevice
{
    /// <summary>
    /// Describes legacy bridge mode.
    /// </summary>
    public enum BlacklightPortMode
    {
        /// <summary>
        /// No setting has yet been indicated.
        /// </summary>
        [Description("Not Set")]
        None,

        /// <summary>
        /// The Blacklight device is an optional concentrator.
        /// </summary>
        [Description("BLII Concentrator")]
        Concentrator,

        /// <summary>
        /// A pure bridge connection between a Net I/O device and a BLII-enabled console.
        /// </summary>
        [Description("Net I/O BLII Bridge")]
        BlacklightBridge,

        /// <summary>
        /// A pure bridge connection between a Net I/O device and an X-Light-enabled console.
        /// </summary>
        [Description("X-Light Bridge")]
        XLightBridge,

        /// <summary>
        /// A pure bridge connection between a Net I/O device and a Live-enabled console.
        /// </summary>
        [Description("Live Console")]
        TempestOcp
    }
}
