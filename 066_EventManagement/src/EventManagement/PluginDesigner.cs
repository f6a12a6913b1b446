/*
 * Mirrors the trigger status onto the displays of another event's assigner function as LED On or
 * Off. The target routing id comes from a ConditionEventArgs memento or user-key tally settings
 * args, and each configure call runs Build, which resolves the target function through the
 * EventManager singleton. Until a target function is found, Fire sends nothing.
 */
using PRIRORA.UtilsLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
	/// <summary>
	/// The actions to take when a(n) trigger is pressed
	/// </summary>
	internal class PluginDesigner : EventDestinationHost
	{
		/// <summary>
		/// Starts as this host's own routing id, so before configuration Build looks up this host's
		/// own event.
		/// </summary>
		private int m_targetEventRoutingId;

		/// <summary>
		/// The assigner function of the target event routing id
		/// </summary>
		private EventTriggerAssignerFunction m_targetFunction;

		public PluginDesigner(int eventRoutingId, int parentRoutingId)
			: base(eventRoutingId, parentRoutingId)
		{
			m_targetEventRoutingId = eventRoutingId;
		}

		public override void Build()
		{
			base.Build();

			// The target function is looked up for the current id; a target id of zero or less clears it.
			if (m_targetEventRoutingId > 0)
			{
				// The lookup runs on every Build with a positive id and replaces any earlier
				// function.
				m_targetFunction = Singleton<EventManager>.Instance.DisconnectLineAndDisconnectNetwork(m_targetEventRoutingId);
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

		/// <summary>
		/// Called when the trigger receives an indication to, well, fire!
		/// </summary>
		protected override void Fire()
		{
			if (CurrentStatus is BoolValueEventArgs)
			{
				bool on = (CurrentStatus as BoolValueEventArgs).BoolValue;

				if (m_targetFunction != null)
				{
					// Example: a true status sends LedValueEventArgs.On, a false one Off; other
					// status types send nothing.
					m_targetFunction.SendToDisplays(on ? LedValueEventArgs.On : LedValueEventArgs.Off);
				}
			}
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			// A memento of another type is ignored and Build is not run.
			ConditionEventArgs memento1 = memento as ConditionEventArgs;

			if (memento1 != null)
			{
				m_targetEventRoutingId = memento1.TargetEventRoutingId;
				Build();
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
		{
			UserKeyTallyEventDestinationSettingsValueEventArgs eventArgs =
				args as UserKeyTallyEventDestinationSettingsValueEventArgs;

			if (eventArgs != null)
			{
				m_targetEventRoutingId = eventArgs.TargetEventRoutingId;
				Build();
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new ConditionEventArgs(m_eventRoutingId, m_parentRoutingId, m_targetEventRoutingId);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
				m_targetEventRoutingId);
		}

		/// <summary>
		/// Unlike CollateEventArgs, this passes this host's own routing id as the target instead of
		/// the stored one.
		/// </summary>
		public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
				m_eventRoutingId);
		}

		/// <summary>
		/// Protobuf contract storing only the target id, as member 1.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public class ConditionEventArgs : EventDestinationHostMemento
		{
			[ProtoBuf.ProtoMember(1)] private readonly int m_targetEventRoutingId;

			public ConditionEventArgs()
			{
			}

			public ConditionEventArgs(int eventRoutingId, int parentRoutingId, int targetEventRoutingId) : base(eventRoutingId, parentRoutingId)
			{
				m_targetEventRoutingId = targetEventRoutingId;
			}

			public int TargetEventRoutingId
			{
				get { return m_targetEventRoutingId; }
			}
		}
	}
}
