using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	/// <summary>
	/// This version of the RealPrepareEventArgs can be sent in response
	/// to SmoothValueRealPrepareEventArgs request. If applied, the DAL29 Flex Button is
	/// delayed from update and assuming no further events newer then the time specified,
	/// Flex Button will acquire DelayedValueRealValueEventArgs.
	/// </summary>
	[ProtoContract]
	[DataContract]
	public class DelayedValueRealPrepareEventArgs : RealPrepareEventArgs
	{
		public DelayedValueRealPrepareEventArgs()
		{
		}

		/// <summary>
		/// Time in millseconds to wait before applying new DelayedValueRealValueEventArgs object update.
		/// </summary>
		[DataMember]
		[ProtoMember(1)]
		public int LikelyValueDelayMs { get; set; }
	}
}
