/*
 * Device settings for a live recorder, adding an optional recorder number and a rehearse flag. The
 * copy constructor copies the base fields and both values, and DeepClone returns such a copy.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.IODevice
{
	[DataContract]
	[ProtoContract]
	public class LiveRecorderSettings : DeviceSettings, IDeepCloneable
	{
		public const string LiveRecorderClassificationName = "Live Recorder";
		public const int NotInUse = 0;

		public LiveRecorderSettings() : base()
		{
		}

		public LiveRecorderSettings(LiveRecorderSettings other)
			: base(other)
		{
			RecorderNumber = other.RecorderNumber;
			RehearseModeEngaged = other.RehearseModeEngaged;
		}

		[DataMember]
		[ProtoMember(1)]
		public int? RecorderNumber { get; set; }

		[DataMember]
		[ProtoMember(2)]
		public bool? RehearseModeEngaged { get; set; }

		public object DeepClone()
		{
			return new LiveRecorderSettings(this);
		}
	}
}
