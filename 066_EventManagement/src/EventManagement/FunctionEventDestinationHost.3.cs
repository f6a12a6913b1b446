/*
 * Forwards a boolean event status to one assigned console function as switch events. Build turns
 * the configured function id into one EventAssignerControl, or into one per regular of its
 * regularity when the regular is ignored, assigns each through the Assigner and keeps them keyed
 * by id. Fire picks a switch sequence from the destination option and sends it to every stored
 * control. The memento stores the function id flattened into separate fields and rebuilds it on
 * read, and UpdateData maps an unset option in older data to press-and-release.
 */
using System;
using System.Collections.Generic;

using ProtoBuf;

using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Project;
using PRIRORA.Severity;

namespace EventManagement
{
	internal class FunctionEventDestinationHost : EventDestinationHost
	{
		private const string HostTypeName = "FunctionEventDestinationHost";

		/// <summary>
		/// Target function; null means Build creates no destinations.
		/// </summary>
		protected NetworkFunctionId m_functionId;
		protected string m_displayName;
		protected FunctionDestinationOption m_option;
		/// <summary>
		/// When true, the function's own regular is replaced by each regular of its regularity in
		/// turn.
		/// </summary>
		protected bool m_ignoreRegular;

		protected Dictionary<NetworkFunctionId, EventAssignerControl> m_destinations = new Dictionary<NetworkFunctionId, EventAssignerControl>();

		public FunctionEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
			: base(eventRoutingId, parentRoutingId, traceSource)
		{
			m_option = FunctionDestinationOption.OnPress;
		}

		protected override string DebugTracableTypeName => HostTypeName;

		public override void Build()
		{
			// Destroy releases prior controls so that re-running Build does not add keys already
			// present.
			Destroy();
			base.Build();

			if ( m_functionId != null )
			{
				// A function with regularity None or location None gets no destination.
				if (m_functionId.Regularity != AssignerRegularity.None &&
					m_functionId.Location != AssignerFunctionLocation.None)
				{
					int regular = m_functionId.Regular;

					// With the regular kept, this loop runs once with the id's own regular; for
					// example, regular 2 gives the control name FunctionEventDestinationHost2.
					foreach (int valueRegular in !m_ignoreRegular ? (IEnumerable<int>)new int[] { regular } :
						AssignerRegularityHelper.AllRegulars(m_functionId.Regularity))
					{
						// when the regular is ignored, the function is assigned once for every regular
						NetworkFunctionId networkFunctionId = !m_ignoreRegular ? m_functionId :
							new NetworkFunctionId(m_functionId.Name, m_functionId.Regularity, valueRegular,
								m_functionId.Index, m_functionId.Location);

						EventAssignerControl eventAssignerControl =
							new EventAssignerControl(new ControlId(HostTypeName + valueRegular, AssignerRegularity.Button, m_eventRoutingId, m_parentRoutingId));

						// The assignment uses the configured function's location, including for
						// ids rebuilt per regular.
						Assigner.TheAssigner.AssignById(eventAssignerControl, networkFunctionId, m_functionId.Location);

						m_destinations.Add(networkFunctionId, eventAssignerControl);
					}
				}
			}
		}

		public override void Destroy()
		{
			foreach (EventAssignerControl eventAssignerControl in m_destinations.Values)
			{
				eventAssignerControl.PrepareForDestroy();
			}

			m_destinations.Clear();
			base.Destroy();
		}

		protected override void Fire()
		{
			// Non-boolean statuses are ignored.
			if (CurrentStatus is BoolValueEventArgs)
			{
				bool flag = (CurrentStatus as BoolValueEventArgs).BoolValue;

				// OnPress sends On for true and Off for false, and OnRelease sends the opposite.
				// The other three options act only on true and send nothing on false: a PrePress,
				// Press, Release sequence, a lone On, or a lone Off respectively.
				switch (m_option)
				{
					case FunctionDestinationOption.OnPress:
						SendState(flag);
						break;
					case FunctionDestinationOption.OnRelease:
						SendState(!flag);
						break;
					case FunctionDestinationOption.BothPressAndRelease:
						if (flag)
						{
							SendPressAndRelease();
						}
						break;
					case FunctionDestinationOption.PressReleaseAndPress:
						if (flag)
						{
							SendOn();
						}
						break;
					case FunctionDestinationOption.PressReleaseAndRelease:
						if (flag)
						{
							SendOff();
						}
						break;
					default:
						break;
				}
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			// A memento of another type leaves the host unchanged and does not rebuild it.
			if (memento is FunctionEventDestinationHostMemento functionEventDestinationHostMemento)
			{
				m_functionId = functionEventDestinationHostMemento.FunctionId;
				m_displayName = functionEventDestinationHostMemento.DisplayName;
				m_option = functionEventDestinationHostMemento.Option;
				m_ignoreRegular = functionEventDestinationHostMemento.IgnoreRegular;

				// Build runs after all fields are copied, so the assignments reflect the new
				// function id and regular setting.
				Build();
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			// Base settings are applied before this host's own fields and the rebuild.
			base.ConfigureFromEventArgs(args, owner);

			if (args is FunctionEventDestinationSettingsValueEventArgs)
			{
				FunctionEventDestinationSettingsValueEventArgs functionEventDestinationSettingsValueEventArgs = args as FunctionEventDestinationSettingsValueEventArgs;

				m_functionId = functionEventDestinationSettingsValueEventArgs.FunctionId;
				m_displayName = functionEventDestinationSettingsValueEventArgs.DisplayName;
				m_option = functionEventDestinationSettingsValueEventArgs.Option;
				m_ignoreRegular = functionEventDestinationSettingsValueEventArgs.IgnoreRegular;

				Build();
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			// The memento constructor flattens the function id, so a null id is accepted here.
			return new FunctionEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_functionId, m_displayName, m_option, m_ignoreRegular);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
				CurrentStatusBool, m_functionId, m_displayName, m_option, m_ignoreRegular);
		}

		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// For data saved with major version below 1, or major 1 and minor at most 1, an option
			// still at the enum's default value becomes BothPressAndRelease; any other option is
			// kept.
			if ((oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1)) && m_option == default(FunctionDestinationOption))
			{
				m_option = FunctionDestinationOption.BothPressAndRelease;
			}
		}

		/// <summary>
		/// Each destination gets all three events in order before the next destination receives
		/// any.
		/// </summary>
		private void SendPressAndRelease()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> keyValuePair in m_destinations)
			{
				keyValuePair.Value.Send(SwitchValueEventArgs.PrePress);
				keyValuePair.Value.Send(SwitchValueEventArgs.Press);
				keyValuePair.Value.Send(SwitchValueEventArgs.Release);
			}
		}

		private void SendOn()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> keyValuePair in m_destinations)
			{
				keyValuePair.Value.Send(SwitchValueEventArgs.On);
			}
		}

		private void SendOff()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> keyValuePair in m_destinations)
			{
				keyValuePair.Value.Send(SwitchValueEventArgs.Off);
			}
		}

		/// <summary>
		/// True sends On and false sends Off to every destination.
		/// </summary>
		private void SendState(bool on)
		{
			if (on)
			{
				SendOn();
			}
			else
			{
				SendOff();
			}
		}

		/// <summary>
		/// The ProtoMember numbers identify fields in stored data, so changing them stops earlier
		/// saves from reading back correctly.
		/// </summary>
		[ProtoContract]
		public class FunctionEventDestinationHostMemento : EventDestinationHostMemento
		{
			[ProtoMember(1)]
			private readonly string m_name;

			[ProtoMember(2)]
			private readonly AssignerRegularity m_regularity;

			[ProtoMember(3)]
			private readonly int m_regular;

			[ProtoMember(4)]
			private readonly int m_index;

			[ProtoMember(5)]
			private readonly AssignerFunctionLocation m_location;

			[ProtoMember(6)]
			private readonly string m_displayName;

			[ProtoMember(7)]
			private readonly FunctionDestinationOption m_option;

			[ProtoMember(8)]
			private readonly bool m_ignoreRegular;

			/// <summary>
			/// Parameterless constructor lets protobuf-net create an instance before filling the
			/// tagged fields.
			/// </summary>
			public FunctionEventDestinationHostMemento() : base()
			{
			}

			public FunctionEventDestinationHostMemento(int eventRoutingId, int parentRoutingId,
				NetworkFunctionId functionId, string displayName, FunctionDestinationOption option,
				bool ignoreRegular) : base(eventRoutingId, parentRoutingId)
			{
				// A null id is stored as a null name with regularity None, regular 0, index 0 and
				// location None.
				m_name = functionId == null ? null : functionId.Name;
				m_regularity = functionId == null ? AssignerRegularity.None : functionId.Regularity;
				m_regular = functionId == null ? 0 : functionId.Regular;
				m_index = functionId == null ? 0 : functionId.Index;
				m_location = functionId == null ? AssignerFunctionLocation.None : functionId.Location;
				m_displayName = displayName;
				m_option = option;
				m_ignoreRegular = ignoreRegular;
			}

			/// <summary>
			/// Returns null when no name was stored, so both a null id and an id with a null name
			/// read back as null; otherwise a new NetworkFunctionId is built on each access.
			/// </summary>
			public NetworkFunctionId FunctionId
			{
				get
				{
					if (m_name == null)
					{
						return null;
					}
					else
					{
						return new NetworkFunctionId(m_name, m_regularity, m_regular, m_index, m_location);
					}
				}
			}

			public string DisplayName => m_displayName;

			public FunctionDestinationOption Option => m_option;

			public bool IgnoreRegular => m_ignoreRegular;
		}
	}
}
