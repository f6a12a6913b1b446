/*
 * Fires a cue's input action when the incoming status is a true boolean. The target is a cue
 * unique ID plus an input action index. CloseDrive stores a new pair and rebuilds, and Build looks
 * up the matching InputAction through the event manager singleton's IOActionProvider and caches it
 * for Fire. Mementos and settings event args carry the pair both ways, and the protobuf class
 * DatabaseSerializer persists it.
 */
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	/// <summary>
	/// Event destination that fires an input action of a cue.
	/// </summary>
	internal class MenuItemSet : EventDestinationHost
	{
		/// <summary>
		/// Cue unique ID of the target; it starts at 0, which is also what
		/// CollateEventArgsForDuplication hands out.
		/// </summary>
		protected int childContainer;
		protected int linePosition;

		protected InputAction activeLine;

		public MenuItemSet(int eventRoutingId, int parentRoutingId)
			: base(eventRoutingId, parentRoutingId)
		{
			childContainer = 0;
			linePosition = 0;
		}

		public int DeployActivity
		{
			get { return childContainer; }
		}

		public int ViewBuilder
		{
			get { return linePosition; }
		}

		protected InputAction EnableIcon()
		{
			// Returns null when no IOActionProvider is set, and Fire then does nothing; otherwise
			// the result of FindInputAction for the current cue and index, which may also be null.
			return Singleton<PRIRORA.EventManagement.EventManager>.Instance.IOActionProvider == null ? null : Singleton<PRIRORA.EventManagement.EventManager>.Instance.IOActionProvider.FindInputAction(childContainer, linePosition);
		}

		public override void Build()
		{
			// Destroy runs before the base Build, so repeated calls such as the one from
			// CloseDrive start from a torn-down state.
			Destroy();

			base.Build();

			activeLine = EnableIcon();
		}

		protected override void Fire()
		{
			if (activeLine != null)
			{
				bool state = false;
				// Any status that is not a BoolValueEventArgs counts as false, and false fires
				// nothing; only true fires the action, with a null argument.
				if (CurrentStatus is BoolValueEventArgs)
				{
					state = (CurrentStatus as BoolValueEventArgs).BoolValue;
				}

				if (state)
				{
					activeLine.Fire(null);
				}
			}
		}

		public void CloseDrive(int cueUniqueId, int inputActionIndex)
		{
			// Rebuilds only when the pair changes; setting the same cue and index again keeps the
			// cached action.
			if (childContainer != cueUniqueId ||
				linePosition != inputActionIndex)
			{
				Destroy();

				childContainer = cueUniqueId;
				linePosition = inputActionIndex;

				Build();
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
		{
			var mem = memento as DatabaseSerializer;
			if (mem != null)
			{
				CloseDrive(mem.ProcessPartition, mem.ReduceCommand);
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
		{
			var msEventArgs = args as CueEventDestinationSettingsValueEventArgs;
			if (msEventArgs != null)
			{
				CloseDrive(msEventArgs.CueUniqueId, msEventArgs.InputActionIndex);
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new DatabaseSerializer(m_eventRoutingId, m_parentRoutingId, childContainer, linePosition);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, childContainer, linePosition);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			// Duplicates get cue 0 and index 0 instead of this module's target, so a copy starts
			// with the constructor's defaults.
			return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0);
		}

		[ProtoContract]
		public class DatabaseSerializer : EventDestinationHostMemento
		{
			[ProtoMember(1)] private readonly int m_cueUniqueId;
			[ProtoMember(2)] private readonly int m_inputActionIndex;

			/// <summary>
			/// Parameterless constructor for protobuf deserialization, which then fills the
			/// ProtoMember fields.
			/// </summary>
			public DatabaseSerializer() { }

			public DatabaseSerializer(int eventRoutingId, int parentRoutingId, int cueUniqueId, int inputActionIndex)
				: base(eventRoutingId, parentRoutingId)
			{
				m_cueUniqueId = cueUniqueId;
				m_inputActionIndex = inputActionIndex;
			}

			public int ProcessPartition
			{
				get { return m_cueUniqueId; }
			}

			public int ReduceCommand
			{
				get { return m_inputActionIndex; }
			}
		}
	}
}
