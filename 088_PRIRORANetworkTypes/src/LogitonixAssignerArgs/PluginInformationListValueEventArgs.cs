/*
 * Carries a list of PluginInformation together with the plugin host as one serializable event
 * argument. The list is held by reference and exposed through a read-only wrapper over the live
 * list, and the object reports that it cannot be considered immutable.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
	[DataContract]
	[ProtoContract]
	public class PluginInformationListValueEventArgs : ValueEventArgs
	{
		[DataMember]
		[ProtoMember(1)]
		List<PluginInformation> m_pluginInfoList;

		[DataMember]
		[ProtoMember(2)]
		PRIRORA.NetworkTypes.Enums.DawControl.PluginHost m_host;

		public PluginInformationListValueEventArgs(List<PluginInformation> pluginInfoList,
			PRIRORA.NetworkTypes.Enums.DawControl.PluginHost host)
		{
			// pluginInfoList must not be null, or reading PluginInfoList throws.
			m_pluginInfoList = pluginInfoList;
			m_host = host;
		}

		public PluginInformationListValueEventArgs()
			: this(new List<PluginInformation>(), PRIRORA.NetworkTypes.Enums.DawControl.PluginHost.NotSet)
		{	
		}

		public override bool CanBeConsideredImmutable => false;

		public IReadOnlyList<PluginInformation> PluginInfoList => m_pluginInfoList.AsReadOnly();

		public PRIRORA.NetworkTypes.Enums.DawControl.PluginHost Host => m_host;
	}
}
