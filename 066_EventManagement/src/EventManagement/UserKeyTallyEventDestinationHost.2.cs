using PRIRORA.NetworkTypes;


using PRIRORA.EventManagement;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	/// <summary>
	/// This class represents a User Control Tally destination processor. It takes an event and has it 
	/// fire Led-Off or Led-On commands against a particular User Control.
	/// </summary>
	class UserKeyTallyEventDestinationHost : EventDestinationHost
	{
		/// <summary>
		/// The event routing id of the event we control. 
		/// </summary>
		private int targetEventRoutingId;
		/// <summary>
		/// The function to send the event to. 
		/// </summary>
		private EventTriggerAssignerFunction targetFunction;

		public UserKeyTallyEventDestinationHost(int eventRoutingId, int parentRoutingId, PRIRORA.Severity.SeverityTraceSource traceSource) :
			base(eventRoutingId, parentRoutingId, traceSource)
		{
			targetEventRoutingId = eventRoutingId;
		}

		/// <summary>
		/// Builds the object based on the given event operation to control
		/// </summary>
		public override void Build()
		{
			base.Build();
			// The target function is looked up once per id; a non-positive id clears it, and Fire
			// then sends nothing.
			if (targetEventRoutingId > 0)
			{
				targetFunction = Singleton<PRIRORA.EventManagement.EventManager>.Instance.DisposeMenuItem(targetEventRoutingId);
			}
			else if (targetFunction != null && targetEventRoutingId <= 0)
			{
				targetFunction = null;
			}
		}

		/// <summary>
		/// Destroys our tracking mechanism for our event operation control
		/// </summary>
		public override void Destroy()
		{
			// Dropping the reference stops Fire from lighting the tally until Build looks the
			// function up again.
			targetFunction = null;
			base.Destroy();
		}

		/// <summary>
		/// This should be called when the trigger value on the Event is fired. The tally of the target function
		/// is switched on or off to match the event's value.
		/// </summary>
		protected override void Fire()
		{
			if (CurrentStatus is BoolValueEventArgs)
			{
				bool state = (CurrentStatus as BoolValueEventArgs).BoolValue;
				if (targetFunction != null)
				{
					// The cast gives the conditional a common type so both the On and Off values
					// can be passed.
					targetFunction.SendToDisplays(state ? (ValueEventArgs)LedValueEventArgs.On : LedValueEventArgs.Off);
				}
			}
		}

		/// <summary>
		/// Configures the object from the memento.
		/// </summary>
		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			UserKeyTallyEventDestinationHost.UserKeyTallyEventDestinationHostMemento mem = memento as UserKeyTallyEventDestinationHost.UserKeyTallyEventDestinationHostMemento;
			if (mem != null)
			{
				// The held function is dropped so that Build looks up the new target.
				targetFunction = null;
				targetEventRoutingId = mem.TargetEventRoutingId;
				Build();
			}
		}

		/// <summary>
		/// Configures the object from event args.
		/// </summary>
		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			var settings = args as UserKeyTallyEventDestinationSettingsValueEventArgs;
			if (settings != null)
			{
				targetFunction = null;
				targetEventRoutingId = settings.TargetEventRoutingId;
				Build();
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new UserKeyTallyEventDestinationHost.UserKeyTallyEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, targetEventRoutingId);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, targetEventRoutingId);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			// A duplicate targets the event being duplicated rather than the stored target id.
			return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_eventRoutingId);
		}

		[ProtoBuf.ProtoContract]
		public class UserKeyTallyEventDestinationHostMemento : EventDestinationHostMemento
		{
			/// <summary>
			/// Proto member number defines the stored format and must stay fixed for saved data to
			/// load.
			/// </summary>
			[ProtoBuf.ProtoMember(1)]
			private readonly int targetEventRoutingId;

			//Empty Constructor used by ProtoBuf
			public UserKeyTallyEventDestinationHostMemento() { }

			public UserKeyTallyEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, int targetRoutingId)
				: base(eventRoutingId, parentRoutingId)
			{
				targetEventRoutingId = targetRoutingId;
			}

			public int TargetEventRoutingId
			{
				get
				{
					return targetEventRoutingId;
				}
			}
		}
	}
}
