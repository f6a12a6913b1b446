/*
 * Marks a prepare event for delta values and adds no members to PrepareEventArgs.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	[DataContract]
	public class DeltaPrepareEventArgs : PrepareEventArgs
	{
		public DeltaPrepareEventArgs() : base() { }
	}
}
