/*
 * Bundles a scene filter value with protect enabled flags keyed first by AssignerRegularity and
 * then by an int, for protobuf and data contract transport. Both properties return the stored
 * objects themselves, so changes made through ProtectEnabledStates affect this event.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	[DataContract]
	public class ProtectFilterValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private SceneFilterValueEventArgs m_sceneFilterValueEventArgs;

		[ProtoMember(2)]
		[DataMember]
		private Dictionary<AssignerRegularity, Dictionary<int, bool>> m_protectEnabledStates;

		public ProtectFilterValueEventArgs(SceneFilterValueEventArgs sceneFilterValueEventArgs, Dictionary<AssignerRegularity, Dictionary<int, bool>> protectEnabledStates)
		{
			m_sceneFilterValueEventArgs = sceneFilterValueEventArgs;
			m_protectEnabledStates = protectEnabledStates;
		}

		// required parameterless constructor for Protobuf
		private ProtectFilterValueEventArgs()
		{
			// After this constructor ProtectEnabledStates is an empty map, while the scene filter
			// stays null.
			m_protectEnabledStates = new Dictionary<AssignerRegularity, Dictionary<int, bool>>();
		}

		public SceneFilterValueEventArgs SceneFilterValueEventArgs => m_sceneFilterValueEventArgs;

		public Dictionary<AssignerRegularity, Dictionary<int, bool>> ProtectEnabledStates => m_protectEnabledStates;
	}
}
