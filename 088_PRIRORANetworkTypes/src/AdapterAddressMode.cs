namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Enumeration of adapter address mode.
    /// </summary>
    public enum AdapterAddressMode
    {
        /// <summary>
        /// The DHCP.
        /// </summary>
        Dhcp = 0,

        /// <summary>
        /// The fixed.
        /// </summary>
        Fixed = 1
    }

}
