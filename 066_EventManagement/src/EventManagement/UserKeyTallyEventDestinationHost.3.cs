/*
 * Mirrors an event's boolean state as an LED tally on the displays of a target event's trigger
 * function. Build looks that function up through the EventManager singleton by the stored target
 * routing id, and Fire sends LedValueEventArgs On or Off to its displays. The target defaults to
 * this host's own routing id. Setting it from a memento or settings args rebuilds, and Destroy
 * drops the looked-up function. Duplication args always name this host's own routing id as the
 * target.
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	internal class UserKeyTallyEventDestinationHost : EventDestinationHost
	{
		private int m_targetEventRoutingId;
		private EventTriggerAssignerFunction m_targetFunction;

		public UserKeyTallyEventDestinationHost(int eventRoutingId, int parentRoutingId)
			: base(eventRoutingId, parentRoutingId)
		{
			m_targetEventRoutingId = eventRoutingId;
		}

		public override void Build()
		{
			// Unlike the other hosts, Destroy is not called first; the lookup below simply
			// replaces any earlier reference.
			base.Build();
			// A function is looked up for a positive target id; a target id of zero or below
			// drops it.
			if (m_targetEventRoutingId > 0)
			{
				m_targetFunction = Singleton<EventManager>.Instance.CloseOutlineAndJoinDirectory(m_targetEventRoutingId);
			}
			else if (m_targetFunction != null && m_targetEventRoutingId <= 0)
			{
				m_targetFunction = null;
			}
		}

		public override void Destroy()
		{
			m_targetFunction = null;
			base.Destroy();
		}

		protected override void Fire()
		{
			if (CurrentStatus is BoolValueEventArgs)
			{
				bool flag = (CurrentStatus as BoolValueEventArgs).BoolValue;
				if (m_targetFunction != null)
				{
					// With no target function, for example after Destroy or with a target id of
					// zero or below, nothing is sent.
					m_targetFunction.SendToDisplays(flag ? LedValueEventArgs.On : LedValueEventArgs.Off);
				}
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			UserKeyTallyEventDestinationHostMemento tallyMemento = memento as UserKeyTallyEventDestinationHostMemento;
			if (tallyMemento != null)
			{
				m_targetEventRoutingId = tallyMemento.TargetEventRoutingId;
				Build();
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			UserKeyTallyEventDestinationSettingsValueEventArgs userKeyTallyEventDestinationSettingsValueEventArgs = args as UserKeyTallyEventDestinationSettingsValueEventArgs;
			if (userKeyTallyEventDestinationSettingsValueEventArgs != null)
			{
				m_targetEventRoutingId = userKeyTallyEventDestinationSettingsValueEventArgs.TargetEventRoutingId;
				Build();
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new UserKeyTallyEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_targetEventRoutingId);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_targetEventRoutingId);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			// The stored target is replaced by this host's own event routing id, so a duplicate is
			// configured to tally its own event.
			return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_eventRoutingId);
		}

		[ProtoBuf.ProtoContract]
		public class UserKeyTallyEventDestinationHostMemento : EventDestinationHostMemento
		{
			[ProtoBuf.ProtoMember(1)]
			private readonly int m_targetEventRoutingId;

			public int TargetEventRoutingId => m_targetEventRoutingId;

			public UserKeyTallyEventDestinationHostMemento()
			{
			}

			public UserKeyTallyEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, int targetEventRoutingId)
				: base(eventRoutingId, parentRoutingId)
			{
				m_targetEventRoutingId = targetEventRoutingId;
			}
		}
	}
}
