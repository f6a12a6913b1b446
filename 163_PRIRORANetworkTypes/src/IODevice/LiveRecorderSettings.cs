using ProtoBuf;
using PRIRORA.UtilsLib;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes.IODevice
{
	/// <summary>
	/// Live recorder settings.  This class should only have run-time mutable properties, since some classifications are fixed.
	/// </summary>
	[DataContract, ProtoContract]
	public class LiveRecorderSettings : DeviceSettings, IDeepCloneable
	{
		public const string LiveRecorderClassificationName = "Live Recorder";
		/// <summary>
		/// RecorderNumber value meaning the recorder is not in use.
		/// </summary>
		public const int NotInUse = 0;
		public LiveRecorderSettings()
		{ }

		public LiveRecorderSettings(LiveRecorderSettings other) : base(other)
		{
			RecorderNumber = other.RecorderNumber;
			RehearseModeEngaged = other.RehearseModeEngaged;
		}

		/// <summary>
		/// Number of the recorder, if known
		/// </summary>
		[ProtoMember(1)]
		[DataMember]
		public int? RecorderNumber { get; set; }

		/// <summary>
		/// Flag indicating whether the recorder is currently in rehearse mode, if known
		/// </summary>
		[DataMember]
		[ProtoMember(2)]
		public bool? RehearseModeEngaged { get; set; }

		public object DeepClone()
		{
			// The copy constructor copies values only, so the clone is independent of this
			// instance.
			return new LiveRecorderSettings(this);
		}
	}
}
