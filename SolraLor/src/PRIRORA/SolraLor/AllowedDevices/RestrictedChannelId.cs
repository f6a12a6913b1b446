namespace PRIRORA.SolraLor.AllowedDevices
{
    /// <summary>
    /// A device channel as the allowed devices list names it: its kind and the device's own
    /// number for it. Equal when both are.
    /// </summary>
    public struct RestrictedChannelId
    {
        /// <summary>
        /// No channel: what an address that names no channel of a hosted device gives.
        /// </summary>
        public static readonly RestrictedChannelId Invalid = new RestrictedChannelId(RestrictedChannelType.Unknown, -1);

        private readonly RestrictedChannelType m_type;

        private readonly int m_number;

        public RestrictedChannelId(RestrictedChannelType type, int number)
        {
            m_type = type;
            m_number = number;
        }
    }
}
