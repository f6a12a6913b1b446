/*
 * Sends switch messages to one network function when a boolean trigger status arrives, or to that
 * function on each of its regulars when the ignore-regular flag is set. Configuration comes from a
 * TemplateSerializer memento or from settings event args, which copy the same four values and then
 * call Build. Build releases the old controls and assigns one EventAssignerControl per target
 * through the assigner. Fire reads CurrentStatus and sends On, Off or a press sequence through
 * every control in the map.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
	/// <summary>
	/// The actions to take when a trigger is pressed
	/// </summary>
	internal class EditorManager : EventDestinationHost
	{
		/// <summary>
		/// Joined with the regular number to name each control, so regular 3 gives
		/// "FunctionEventDestinationHost3".
		/// </summary>
		private const string ControlNamePrefix = "FunctionEventDestinationHost";

		/// <summary>
		/// The function(s) to send the switch values to
		/// </summary>
		protected NetworkFunctionId m_functionId;

		/// <summary>
		/// The display name of the function
		/// </summary>
		protected string m_displayName;

		/// <summary>
		/// What to do with the line(s)
		/// </summary>
		protected FunctionDestinationOption m_option;

		/// <summary>
		/// Whether the function is assigned on all of its regulars
		/// </summary>
		protected bool m_ignoreRegular;

		/// <summary>
		/// The assigner function control(s) model the relevant function id here
		/// </summary>
		protected Dictionary<NetworkFunctionId, EventAssignerControl> m_assignerControls =
			new Dictionary<NetworkFunctionId, EventAssignerControl>();

		/// <summary>
		/// The option starts as Follow, so the host mirrors the trigger state once configured;
		/// until a Configure method sets a function id, Build assigns nothing.
		/// </summary>
		public EditorManager(int eventRoutingId, int parentRoutingId)
			: base(eventRoutingId, parentRoutingId)
		{
			m_option = FunctionDestinationOption.Follow;
		}

		public override void Build()
		{
			// Destroy runs first so controls from an earlier configuration are prepared and
			// removed from the map before new ones are assigned; without it a rebuild would add a
			// second set.
			Destroy();

			base.Build();

			// Only a complete id is assigned: a null id, Nothing regularity or Unknown location
			// leaves the map empty, so Fire then sends to no control.
			if (m_functionId != null && m_functionId.Regularity != AssignerRegularity.Nothing &&
			    m_functionId.Location != AssignerFunctionLocation.Unknown)
			{
				int r = m_functionId.Regular;

				// With the flag set, AllRegulars supplies the regulars of the id's regularity;
				// otherwise the loop runs once with the id's own regular.
				foreach (
					int regular in m_ignoreRegular ? AssignerRegularityHelper.AllRegulars(m_functionId.Regularity) : new[] { r })
				{
					// Per-regular ids copy name, regularity, index and location and change only
					// the regular; without the flag the configured id itself is the key.
					NetworkFunctionId handler = m_ignoreRegular
						? new NetworkFunctionId(m_functionId.Name, m_functionId.Regularity, regular, m_functionId.Index,
							m_functionId.Location)
						: m_functionId;
					EventAssignerControl eac =
						new EventAssignerControl(
							new ControlId(ControlNamePrefix + regular, AssignerRegularity.One, m_eventRoutingId, m_parentRoutingId));

					Assigner.TheAssigner.AssignById(eac, handler, m_functionId.Location);
					// Dictionary.Add throws on a key already present, so each handler id must be
					// distinct within one build.
					m_assignerControls.Add(handler, eac);
				}
			}
		}

		public override void Destroy()
		{
			foreach (EventAssignerControl eac in m_assignerControls.Values)
			{
				eac.PrepareForDestroy();
			}

			m_assignerControls.Clear();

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

				// Follow and FollowInverted send on both true and false status; Toggle, On and Off
				// act only on a true status. Options without a case, such as ToggleAlt, send
				// nothing, and a status that is not a BoolValueEventArgs is ignored.
				switch (m_option)
				{
					case FunctionDestinationOption.Follow:
						SetSwitch(on);
						break;
					case FunctionDestinationOption.FollowInverted:
						SetSwitch(!on);
						break;
					case FunctionDestinationOption.Toggle:
						if (on)
						{
							// Example: a true status with Toggle sends PrePress, Press, then
							// Release to every control.
							SendPressAndRelease();
						}
						break;
					case FunctionDestinationOption.On:
						if (on)
						{
							SwitchOn();
						}
						break;
					case FunctionDestinationOption.Off:
						if (on)
						{
							SwitchOff();
						}
						break;
				}
			}
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			TemplateSerializer memento1 = memento as TemplateSerializer;

			if (memento1 != null)
			{
				m_functionId = memento1.FunctionId;
				m_displayName = memento1.DisplayName;
				m_option = memento1.Option;
				m_ignoreRegular = memento1.IgnoreRegular;
				Build();
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
		{
			FunctionEventDestinationSettingsValueEventArgs eventArgs =
				args as FunctionEventDestinationSettingsValueEventArgs;

			if (eventArgs != null)
			{
				m_functionId = eventArgs.FunctionId;
				m_displayName = eventArgs.DisplayName;
				m_option = eventArgs.Option;
				m_ignoreRegular = eventArgs.IgnoreRegular;
				Build();
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new TemplateSerializer(m_eventRoutingId, m_parentRoutingId, m_functionId,
				m_displayName, m_option, m_ignoreRegular);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_functionId,
				m_displayName, m_option, m_ignoreRegular);
		}

		private void SendPressAndRelease()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in m_assignerControls)
			{
				kvp.Value.Send(SwitchValueEventArgs.PrePress);
				kvp.Value.Send(SwitchValueEventArgs.Press);
				kvp.Value.Send(SwitchValueEventArgs.Release);
			}
		}

		private void SwitchOn()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in m_assignerControls)
			{
				kvp.Value.Send(SwitchValueEventArgs.On);
			}
		}

		private void SwitchOff()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in m_assignerControls)
			{
				kvp.Value.Send(SwitchValueEventArgs.Off);
			}
		}

		private void SetSwitch(bool on)
		{
			if (on)
			{
				SwitchOn();
			}
			else
			{
				SwitchOff();
			}
		}

		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// Data from a major version below 1, or from 1.0 or 1.1, has ToggleAlt mapped to
			// Toggle; 1.2 is left as read. Nothing is rebuilt, and Fire reads the option directly.
			if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
			{
				if (m_option == FunctionDestinationOption.ToggleAlt)
				{
					m_option = FunctionDestinationOption.Toggle;
				}
			}
		}

		/// <summary>
		/// Protobuf contract that splits the function id into members 1 to 5 beside the other
		/// settings; the member numbers identify fields in stored data, so renumbering breaks
		/// reading earlier saves.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public class TemplateSerializer : EventDestinationHostMemento
		{
			[ProtoBuf.ProtoMember(1)] private readonly string m_name;

			[ProtoBuf.ProtoMember(2)] private readonly AssignerRegularity m_regularity;

			[ProtoBuf.ProtoMember(3)] private readonly int m_regular;

			[ProtoBuf.ProtoMember(4)] private readonly int m_index;
			[ProtoBuf.ProtoMember(5)] private readonly AssignerFunctionLocation m_location;

			[ProtoBuf.ProtoMember(6)] private readonly string m_displayName;

			[ProtoBuf.ProtoMember(7)] private readonly FunctionDestinationOption m_option;

			[ProtoBuf.ProtoMember(8)] private readonly bool m_ignoreRegular;

			public TemplateSerializer()
			{
			}

			public TemplateSerializer(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId,
				string displayName, FunctionDestinationOption option, bool ignoreRegular)
				: base(eventRoutingId, parentRoutingId)
			{
				m_name = functionId == null ? null : functionId.Name;
				m_regularity = functionId == null ? AssignerRegularity.Nothing : functionId.Regularity;
				m_regular = functionId == null ? 0 : functionId.Regular;
				m_index = functionId == null ? 0 : functionId.Index;
				m_location = functionId == null ? AssignerFunctionLocation.Unknown : functionId.Location;

				m_displayName = displayName;

				m_option = option;
				m_ignoreRegular = ignoreRegular;
			}

			public NetworkFunctionId FunctionId
			{
				get
				{
					// A null name gives back a null id, so a saved null id reads back as null;
					// otherwise each read builds a new NetworkFunctionId from the stored parts.
					return m_name == null
						? null
						: new NetworkFunctionId(m_name, m_regularity, m_regular, m_index,
							m_location);
				}
			}

			public string DisplayName
			{
				get { return m_displayName; }
			}

			public FunctionDestinationOption Option
			{
				get { return m_option; }
			}

			public bool IgnoreRegular
			{
				get { return m_ignoreRegular; }
			}
		}
	}
}
