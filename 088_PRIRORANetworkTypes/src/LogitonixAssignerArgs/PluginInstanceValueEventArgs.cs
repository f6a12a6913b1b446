/*
 * Describes one plugin instance (regularity and regular, host, instantiation time, wrapper type
 * and code version) as a mutable serializable event argument. Every value is a public read/write
 * property, set either by the full constructor or by a deserializer after the parameterless one.
 */
using System;
using ProtoBuf;
using PRIRORA.NetworkTypes.Enums.DawControl;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
	[DataContract]
	[ProtoContract]
	public class PluginInstanceValueEventArgs : ValueEventArgs
	{
		public PluginInstanceValueEventArgs()
		{
		}

		public PluginInstanceValueEventArgs(AssignerRegularity regularity, int regular, PluginHost host, long instantiationTime, PluginWrapperType wrapperType, long codeVersion)
		{
			Regularity = regularity;
			Regular = regular;
			Host = host;
			InstantiationTime = instantiationTime;
			HostWrapper = wrapperType;
			PluginCodeVersion = codeVersion;
		}

		/// <summary>
		/// Returns false, and every property here has a public setter.
		/// </summary>
		public override bool CanBeConsideredImmutable => false;

		[DataMember]
		[ProtoMember(1)]
		public AssignerRegularity Regularity { get; set; }

		[DataMember]
		[ProtoMember(2)]
		public int Regular { get; set; }

		/// <summary>
		/// Protobuf tag 3 is not used by this class; new members need numbers not listed here,
		/// because the tags define the wire format.
		/// </summary>
		[DataMember]
		[ProtoMember(4)]
		public PluginHost Host { get; set; }

		[DataMember]
		[ProtoMember(5)]
		public long InstantiationTime { get; set; }

		[DataMember]
		[ProtoMember(6)]
		public PluginWrapperType HostWrapper { get; set; }

		[DataMember]
		[ProtoMember(7)]
		public long PluginCodeVersion { get; set; }

		/// <summary>
		/// Gets regularity and regular
		/// </summary>
		public RegularAndRegularity RegularAndRegularity => new RegularAndRegularity(Regularity, Regular);

		public override string ToString()
		{
			return $"Plugin Instance [Regularity {Regularity}], [Regular {Regular}], [Host DAW {Host}], [Instantiation time {InstantiationTime}] [Wrapper {HostWrapper}] [Version {PluginCodeVersion}]";
		}
	}
}
