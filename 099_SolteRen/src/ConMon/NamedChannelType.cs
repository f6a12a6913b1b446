namespace SolteRen.ConMon
{
    ///<summary>
    /// Represents channel type as named according to the CMM API specification.
    /// Used to located the CMM channel id based on its name.
    ///</summary>
    ///<remarks>
    /// If changes are made to this list, changes will also need to be made to the CMM.
    ///</remarks>
    public class NamedChannelType
    {
        private ChannelType m_id;
        private string m_name;

        /// <summary>
        /// Lookups scan this table in order and return the first match, so each name and each id
        /// must appear only once.
        /// </summary>
        private static readonly NamedChannelType[] Instances =
        {
            new NamedChannelType(ChannelType.Control, "control"),
            new NamedChannelType(ChannelType.Metering, "metering"),
            new NamedChannelType(ChannelType.Status, "status"),
            new NamedChannelType(ChannelType.Broadcast, "broadcast"),
            new NamedChannelType(ChannelType.Local, "local"),
            new NamedChannelType(ChannelType.Serial, "serial"),
            new NamedChannelType(ChannelType.KeepAlive, "keepalive"),
            new NamedChannelType(ChannelType.VendorBroadcast, "vbroadcast"),
            new NamedChannelType(ChannelType.Monitoring, "monitoring")
        };

        private NamedChannelType(ChannelType id, string name)
        {
            this.m_id = id;
            this.m_name = name;
        }

        ///<summary>
        /// Gets the CMM type id for this named channel.
        ///</summary>
        public ChannelType Id
        {
            get { return m_id; }
        }

        ///<summary>
        /// Gets the name of this named channel.
        ///</summary>
        public string Name
        {
            get { return m_name; }
        }

        ///<summary>
        /// Gets the CMM type id for the channel named `name`, if that name is known, or None if it was not known.
        ///</summary>
        ///<param name="name">The name of the named channel.</param>
        ///<returns>
        /// Gets the CMM type id for the channel named `name`, if that name is known, or None if it was not known.
        ///</returns>
        public static ChannelType GetChannelType(string name) {
            // Matching is ordinal and case-sensitive, so "Control" does not match "control". A
            // null name matches nothing and yields None.
            foreach (NamedChannelType nct in Instances) {
                if (nct.m_name == name) {
                    return nct.m_id;
                }
            }

            // None is the signal for an unknown name. Callers must check for it rather than expect
            // an exception.
            return ChannelType.None;
        }


        ///<summary>
        /// Gets the channel name for the named channel with id `id`, if that id is known, or an empty string if it was not known.
        ///</summary>
        ///<param name="id">The id of the named channel</param>
        ///<returns>
        /// Gets the channel name for the named channel with id `id`, if that id is known, or an empty string if it was not known.
        ///</returns>

        public static string GetName(ChannelType id) {
            foreach (NamedChannelType nct in Instances) {
                if (nct.m_id == id) {
                    return nct.m_name;
                }
            }

            // An unknown id, including None, yields an empty string and never null.
            return string.Empty;
        }
    }
}
