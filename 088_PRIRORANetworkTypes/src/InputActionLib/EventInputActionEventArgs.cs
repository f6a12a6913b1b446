/*
 * Input-action event args that also carry an event message, serialized as protobuf member 1 of
 * this subclass. The constructors pass the enabled, one-shot and optional has-fired flags on to
 * the base class.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.EventLib;

namespace PRIRORA.NetworkTypes.InputActionLib
{
	[DataContract]
	[ProtoContract]
	public class EventInputActionEventArgs : InputActionEventArgs
	{
		[DataMember]
		[ProtoMember(1)]
		private readonly EventInfo m_message;

		/// <summary>
		/// Gets the event message.
		/// </summary>
		public EventInfo Message => m_message;

		public EventInputActionEventArgs() { }

		public EventInputActionEventArgs(EventInfo message, bool enabled, bool oneShot, bool hasFired)
			: base(enabled, oneShot, hasFired)
		{
			m_message = message;
		}

		public EventInputActionEventArgs(EventInfo message, bool enabled, bool oneShot)
			: base(enabled, oneShot)
		{
			m_message = message;
		}
	}
}
