/*
 * Forwards a boolean event state to one or more network functions through assigner controls. Build
 * first calls Destroy and then makes one EventAssignerControl per regular: the function id's own
 * regular, or every regular of its regularity when m_ignoreRegular is set. It assigns each control
 * through the shared Assigner and keys it by function id in m_controls. Fire turns the current
 * bool into On, Off or a press sequence, chosen by m_option, and sends it to every control. Both
 * configure methods copy the same four fields and then rebuild, and CreateMemento and
 * CollateEventArgs hand those fields back.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
	internal class FunctionEventDestinationHost : EventDestinationHost
	{
		private const string ControlNamePrefix = "FunctionEventDestinationHost";
		/// <summary>
		/// Holds the controls made by the last Build, keyed by the function id each was assigned
		/// to; Fire reaches functions only through this map, so an empty map means Fire sends
		/// nothing.
		/// </summary>
		protected Dictionary<NetworkFunctionId, EventAssignerControl> m_controls = new Dictionary<NetworkFunctionId, EventAssignerControl>();
		protected NetworkFunctionId m_functionId;
		protected string m_displayName;
		protected FunctionDestinationOption m_option;
		protected bool m_ignoreRegular;

		public FunctionEventDestinationHost(int eventRoutingId, int parentRoutingId)
			: base(eventRoutingId, parentRoutingId)
		{
			// A host that has not been configured yet follows the state directly: true sends On,
			// false sends Off.
			m_option = FunctionDestinationOption.HiddenState;
		}

		public override void Build()
		{
			// Clearing first keeps the map empty before refilling, since Dictionary.Add throws on
			// a key that is already present.
			Destroy();
			base.Build();
			// A null id, or a zero Regularity or Location, builds no controls, so later Fire calls
			// send nothing.
			if (m_functionId != null && m_functionId.Regularity != 0 && m_functionId.Location != 0)
			{
				int regular = m_functionId.Regular;
				IEnumerable<int> regulars;
				if (!m_ignoreRegular)
				{
					IEnumerable<int> single = new int[1] { regular };
					regulars = single;
				}
				else
				{
					regulars = AssignerRegularityHelper.AllRegulars(m_functionId.Regularity);
				}
				foreach (int index in regulars)
				{
					// With m_ignoreRegular set, each id is a copy of the configured one with only
					// Regular replaced by the loop index; otherwise the configured id is used
					// once.
					NetworkFunctionId functionId = (m_ignoreRegular ? new NetworkFunctionId(m_functionId.Name, m_functionId.Regularity, index, m_functionId.Index, m_functionId.Location) : m_functionId);
					// The control name is the prefix plus the regular, so index 3 gives
					// "FunctionEventDestinationHost3".
					EventAssignerControl control = new EventAssignerControl(new ControlId(ControlNamePrefix + index, AssignerRegularity.Bucket, m_eventRoutingId, m_parentRoutingId));
					Assigner.TheAssigner.AssignById(control, functionId, m_functionId.Location);
					m_controls.Add(functionId, control);
				}
			}
		}

		public override void Destroy()
		{
			foreach (EventAssignerControl value in m_controls.Values)
			{
				value.PrepareForDestroy();
			}
			m_controls.Clear();
			base.Destroy();
		}

		protected override void Fire()
		{
			// Statuses that are not boolean are ignored.
			if (CurrentStatus is BoolValueEventArgs)
			{
				bool value = (CurrentStatus as BoolValueEventArgs).BoolValue;
				switch (m_option)
				{
				// Any option without its own case, Latch included, sends nothing.
				default:
					return;
				case FunctionDestinationOption.HiddenState:
					SetAll(value);
					return;
				case FunctionDestinationOption.VisibleState:
					// VisibleState is inverted: true sends Off and false sends On.
					SetAll(!value);
					return;
				case FunctionDestinationOption.PressOnRisingEdge:
					if (!value)
					{
						return;
					}
					PressAll();
					return;
				// This option sends On to every control on a true state and nothing on false.
				case FunctionDestinationOption.ToggleOnRisingEdge:
					if (!value)
					{
						return;
					}
					SwitchAllOn();
					return;
				case FunctionDestinationOption.Off:
					break;
				}
				// Off sends Off on a true state and nothing on false.
				if (value)
				{
					SwitchAllOff();
				}
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			FunctionEventDestinationHostMemento functionMemento = memento as FunctionEventDestinationHostMemento;
			if (functionMemento != null)
			{
				m_functionId = functionMemento.FunctionId;
				m_displayName = functionMemento.DisplayName;
				m_option = functionMemento.Option;
				m_ignoreRegular = functionMemento.IgnoreRegular;
				Build();
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			FunctionEventDestinationSettingsValueEventArgs functionEventDestinationSettingsValueEventArgs = args as FunctionEventDestinationSettingsValueEventArgs;
			if (functionEventDestinationSettingsValueEventArgs != null)
			{
				m_functionId = functionEventDestinationSettingsValueEventArgs.FunctionId;
				m_displayName = functionEventDestinationSettingsValueEventArgs.DisplayName;
				m_option = functionEventDestinationSettingsValueEventArgs.Option;
				m_ignoreRegular = functionEventDestinationSettingsValueEventArgs.IgnoreRegular;
				Build();
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new FunctionEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_functionId, m_displayName, m_option, m_ignoreRegular);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_functionId, m_displayName, m_option, m_ignoreRegular);
		}

		private void PressAll()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> item in m_controls)
			{
				// Each control gets the full PrePress, Press, Release sequence before the next
				// control is handled.
				item.Value.Send(SwitchValueEventArgs.PrePress);
				item.Value.Send(SwitchValueEventArgs.Press);
				item.Value.Send(SwitchValueEventArgs.Release);
			}
		}

		private void SwitchAllOn()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> item in m_controls)
			{
				item.Value.Send(SwitchValueEventArgs.On);
			}
		}

		private void SwitchAllOff()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> item in m_controls)
			{
				item.Value.Send(SwitchValueEventArgs.Off);
			}
		}

		private void SetAll(bool on)
		{
			if (on)
			{
				SwitchAllOn();
			}
			else
			{
				SwitchAllOff();
			}
		}

		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// Data saved at version 1.1 or earlier has Latch replaced by PressOnRisingEdge; for
			// example 1.1 and 0.9 are converted, while 1.2 is left alone.
			if ((oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1)) && m_option == FunctionDestinationOption.Latch)
			{
				m_option = FunctionDestinationOption.PressOnRisingEdge;
			}
		}

		[ProtoBuf.ProtoContract]
		public class FunctionEventDestinationHostMemento : EventDestinationHostMemento
		{
			[ProtoBuf.ProtoMember(1)]
			private readonly string m_name;
			[ProtoBuf.ProtoMember(2)]
			private readonly AssignerRegularity m_regularity;
			[ProtoBuf.ProtoMember(3)]
			private readonly int m_regular;
			[ProtoBuf.ProtoMember(4)]
			private readonly int m_index;
			[ProtoBuf.ProtoMember(5)]
			private readonly AssignerFunctionLocation m_location;
			[ProtoBuf.ProtoMember(6)]
			private readonly string m_displayName;
			[ProtoBuf.ProtoMember(7)]
			private readonly FunctionDestinationOption m_option;
			[ProtoBuf.ProtoMember(8)]
			private readonly bool m_ignoreRegular;

			public NetworkFunctionId FunctionId
			{
				get
				{
					// A null name stands for a null function id, matching what the constructor
					// stores when it is given null.
					if (m_name == null)
					{
						return null;
					}
					return new NetworkFunctionId(m_name, m_regularity, m_regular, m_index, m_location);
				}
			}

			public string DisplayName => m_displayName;

			public FunctionDestinationOption Option => m_option;

			public bool IgnoreRegular => m_ignoreRegular;

			public FunctionEventDestinationHostMemento()
			{
			}

			public FunctionEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName, FunctionDestinationOption option, bool ignoreRegular)
				: base(eventRoutingId, parentRoutingId)
			{
				// The id is flattened into separate serializable fields; a null id becomes a null
				// name with zero or None values elsewhere.
				m_name = ((functionId == null) ? null : functionId.Name);
				m_regularity = ((functionId == null) ? AssignerRegularity.Unknown : functionId.Regularity);
				m_regular = ((functionId == null) ? 0 : functionId.Regular);
				m_index = ((functionId == null) ? 0 : functionId.Index);
				m_location = ((functionId == null) ? AssignerFunctionLocation.None : functionId.Location);
				m_displayName = displayName;
				m_option = option;
				m_ignoreRegular = ignoreRegular;
			}
		}
	}
}
