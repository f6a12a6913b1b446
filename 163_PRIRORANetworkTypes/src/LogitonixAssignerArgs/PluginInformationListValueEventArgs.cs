/*
 * Pairs a list of PluginInformation entries with the plugin host that reported them. The private
 * fields are what gets serialized, and callers read them through getter-only properties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.Enums.DawControl;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
    [DataContract, ProtoContract]
    public class PluginInformationListValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        private List<PluginInformation> m_pluginInfoList;

        [DataMember, ProtoMember(2)]
        private PluginHost m_host;

        public PluginInformationListValueEventArgs(List<PluginInformation> pluginInfoList, PluginHost host)
        {
            m_pluginInfoList = pluginInfoList;
            m_host = host;
        }

        /// <summary>
        /// Starts with an empty list and PluginHost.NotSet.
        /// </summary>
        public PluginInformationListValueEventArgs()
          : this(new List<PluginInformation>(), PluginHost.NotSet)
        {
        }

        public IReadOnlyList<PluginInformation> PluginInfoList
        {
            // AsReadOnly wraps the stored list rather than copying it, so later changes to the
            // list given to the constructor show through.
            get { return m_pluginInfoList.AsReadOnly(); }
        }

        public PluginHost Host
        {
          get { return m_host; }
        }
    }
}
