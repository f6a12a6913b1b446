using System.ComponentModel;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// An enumeration of known adapter names, neither platform specific or user adapter dependent.
    /// </summary>
    public enum NetAdapterId
    {
        /// <summary>
        /// The primary ocp adapter
        /// </summary>
        [Description("Primary OCP")]
        OcpPrimary = 0,

        /// <summary>
        /// The secondary ocp adapter
        /// </summary>
        [Description("Secondary OCP")]
        OcpSecondary = 1,

        /// <summary>
        /// The primary Dante adapter, no longer exists.
        /// </summary>
        [Description("Dante Primary")]
        DantePrimary = 2,

        /// <summary>
        /// The secondary Dante adapter, no longer exists.
        /// </summary>
        [Description("Dante Secondary")]
        DanteSecondary = 3,

        /// <summary>
        /// The LAN adapter, i.e. Local Area Connection
        /// </summary>
        [Description("Connectivity")]
        Lan = 4,

        /// <summary>
        /// The studio integration adapter
        /// </summary>
        [Description("Studio Integration")]
        StudioIntegration = 5,
    }
}
