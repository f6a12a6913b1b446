using System;

namespace SolteRen.ConMon
{
    /// <summary>
    /// A convenience class used to map text representations to ChannelType instances.
    /// </summary>
    public class NamedChannelType
    {
        #region Public Access

        /// <summary>
        /// NamedChannelType's ChannelType instance
        /// </summary>
        public ChannelType Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// NamedChannelType's Name instance
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the ChannelType that matches the supplied name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The ChannelType that matches the supplied name. ChannelType.None is returned if no corresponding ChannelType is found.</returns>
        public static ChannelType GetChannelType(string name)
        {
            // The scan is linear and the first entry whose name matches wins. The comparison is an
            // exact, case-sensitive string equality, so "Control" or a null name yields
            // ChannelType.None.
            foreach (NamedChannelType ct in Instances)
            {
                if (ct.m_name == name)
                {
                    return ct.m_id;
                }
            }

            return ChannelType.None;
        }

        /// <summary>
        /// Gets the name associated with the supplied ChannelType instance.
        /// </summary>
        /// <param name="id">The ChannelType instance.</param>
        /// <returns>Name associated with the ChannelType instance or String.Empty if not found.</returns>
        public static string GetName(ChannelType id)
        {
            // ChannelType.None has no entry in the table, so GetName(ChannelType.None) returns
            // string.Empty rather than a name.
            foreach (NamedChannelType ct in Instances)
            {
                if (ct.m_id == id)
                {
                    return ct.m_name;
                }
            }

            return string.Empty;
        }

        #endregion Public Access

        #region Implementation

        private NamedChannelType(ChannelType id, string name)
        {
            m_id = id;
            m_name = name;
        }

        private ChannelType m_id;
        private string m_name;

        /// <summary>
        /// This table is the only mapping used in both directions. Every id and every name must
        /// appear once; a later duplicate would be unreachable from one of the two lookups.
        /// </summary>
        private static readonly NamedChannelType[] Instances =
            #region NamedChannelType_array
        {
            new NamedChannelType(ChannelType.Control,       "control"),
            new NamedChannelType(ChannelType.Metering,      "metering"),
            new NamedChannelType(ChannelType.Status,        "status"),
            new NamedChannelType(ChannelType.Broadcast,     "broadcast"),
            new NamedChannelType(ChannelType.Local,         "local"),
            new NamedChannelType(ChannelType.Serial,        "serial"),
            new NamedChannelType(ChannelType.KeepAlive,     "keepalive"),
            new NamedChannelType(ChannelType.VendorBroadcast, "vbroadcast"),
            new NamedChannelType(ChannelType.Monitoring,    "monitoring"),
        };
        #endregion NamedChannelType_array
        #endregion Implementation
    }
}
