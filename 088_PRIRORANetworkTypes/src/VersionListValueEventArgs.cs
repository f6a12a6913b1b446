/*
 * Carries VersionData entries as an event payload and prints them as one "Name: CurrentVersion"
 * line each.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// A list containing VersionData items
    /// </summary>
    [DataContract, ProtoContract]
    public class VersionListValueEventArgs : ValueEventArgs
    {
        public VersionListValueEventArgs(params VersionData[] versionData)
        {
            // ToList copies the array, so later changes to the caller's array do not reach this
            // list.
            m_versions=versionData.ToList();
        }

		public VersionListValueEventArgs()
		{
			// Supporting Protocol.Buffers
		}

        [DataMember,ProtoMember(1)]
        private readonly List<VersionData> m_versions = new List<VersionData>();

        public List<VersionData> Versions
        {
            // Returns a fresh copy on each call, so adding or removing items there leaves this
            // list unchanged; the VersionData items themselves are shared.
            get { return new List<VersionData>(m_versions); }
        }

        public string GetVersionsString()
        {
            var sb = new StringBuilder();
            foreach (var version in m_versions)
            {
                sb.AppendLine(version.Name+": "+version.CurrentVersion);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Pretty print version data.
        /// </summary>
        /// <returns>The versions, one per line, or "No versions"</returns>
        public override string ToString()
        {
            if (m_versions.Count == 0)
            {
                return "No versions";
            }
            return GetVersionsString();
        }

        /// <summary>
        /// One shared instance; because Versions hands out copies, its list stays empty.
        /// </summary>
        public static VersionListValueEventArgs Empty { get; } = new VersionListValueEventArgs(new VersionData[0]);

    }
}
