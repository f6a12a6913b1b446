/*
 * Maps switch event kinds to shared SwitchValueEventArgs instances and defines that type. The
 * extension method returns one of six static objects, so repeated switch events reuse the same
 * instances rather than allocating. Only subclasses and the statics can use the value-only
 * constructor; other callers must also give a surface id or use the parameterless constructor,
 * which serializers need.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	public static class SwitchEventExtensions
	{
		/// <summary>
		/// Any value without its own case, including NotSet, falls to the default branch and
		/// returns the shared NotSet instance.
		/// </summary>
		public static SwitchValueEventArgs ToSwitchValueEventArgs(this SwitchEventType switchEventType)
		{
			switch (switchEventType)
			{
				case SwitchEventType.PrePress:
					return SwitchValueEventArgs.PrePress;
				case SwitchEventType.Press:
					return SwitchValueEventArgs.Press;
				case SwitchEventType.Release:
					return SwitchValueEventArgs.Release;
				case SwitchEventType.Off:
					return SwitchValueEventArgs.Off;
				case SwitchEventType.On:
					return SwitchValueEventArgs.On;
				default:
					return SwitchValueEventArgs.NotSet;
			}
		}
	}

	[ProtoContract]
	[ProtoInclude(100, typeof(TileSwitchValueEventArgs))]
	[KnownType(typeof(TileSwitchValueEventArgs))]
	[DataContract]
	public class SwitchValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private readonly SwitchEventType m_switchValue;
		public SwitchEventType SwitchValue => m_switchValue;

		public static readonly SwitchValueEventArgs NotSet = new SwitchValueEventArgs(SwitchEventType.NotSet);
		public static readonly SwitchValueEventArgs PrePress = new SwitchValueEventArgs(SwitchEventType.PrePress);
		public static readonly SwitchValueEventArgs Press = new SwitchValueEventArgs(SwitchEventType.Press);
		public static readonly SwitchValueEventArgs Release = new SwitchValueEventArgs(SwitchEventType.Release);
		public static readonly SwitchValueEventArgs On = new SwitchValueEventArgs(SwitchEventType.On);
		public static readonly SwitchValueEventArgs Off = new SwitchValueEventArgs(SwitchEventType.Off);

		/// <summary>
		/// Protected, so outside code gets value-only instances from the statics or the extension
		/// method rather than building new ones.
		/// </summary>
		protected SwitchValueEventArgs(SwitchEventType switchValue)
		{
			m_switchValue = switchValue;
		}

		public SwitchValueEventArgs(SwitchEventType switchValue, short surfaceId) : this(switchValue)
		{
			SurfaceId = surfaceId;
		}

		/// <summary>
		/// Leaves m_switchValue at the enum's zero value.
		/// </summary>
		public SwitchValueEventArgs()
		{
		}

		public override string ToString() => $"{base.ToString()} {m_switchValue}";
	}
}
