using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using System.Text;

using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// A container used for collection a list of version data to allow firmware updates between
    /// the server and the clients.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class VersionListValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The array is copied into a new list, so later changes to the array do not affect this
        /// object.
        /// </summary>
        public VersionListValueEventArgs(params VersionData[] versionData)
        {
            m_versions = versionData.ToList();
        }

        /// <summary>
        /// The field initializer gives an empty list, so ToString reports "No versions" instead of
        /// throwing.
        /// </summary>
        public VersionListValueEventArgs()
        {
        }

        /// <summary>
        /// Returns a safe list of versions (i.e. a copy).
        /// </summary>
        public List<VersionData> Versions
        {
            get
            {
                // Returns a new list each call. The VersionData items themselves are shared, not
                // copied.
                return new List<VersionData>(m_versions);
            }
        }

        /// <summary>
        /// Returns a string containing the string representation of each member of this collection.
        /// </summary>
        /// <returns>String.</returns>
        public string GetVersionsString()
        {
            StringBuilder builder = new StringBuilder();

            // One line per entry, each ending with the environment newline.
            foreach (VersionData item in m_versions)
            {
                // Explicitly show with +. Also, calling .ToString on a string merely returns the same string.
                builder.AppendLine(item.Name + ": " + item.CurrentVersion);
            }

            return builder.ToString();
        }

        public override string ToString()
        {
            if (m_versions.Count == 0)
            {
                return "No versions";
            }

            return GetVersionsString();
        }

        /// <summary>
        /// List of version data containers.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly List<VersionData> m_versions = new List<VersionData>();
    }
}
