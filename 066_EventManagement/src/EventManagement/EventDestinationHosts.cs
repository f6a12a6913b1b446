/*
 * Three event destination hosts turn the status of an event into output. The GPI host makes a GPO
 * source for the parent routing id in Build, registers it with the LocalTriggerIORegistry, and on
 * Fire maps its action, inversion flag and boolean status to a GPO state. The MIDI host makes a
 * MIDI source the same way and sends its configured message when the status is true. In both,
 * Build calls Destroy first, so building again deregisters the earlier source before a new one is
 * registered. Settings come in from a memento or from settings event args and go back out through
 * CreateMemento and CollateEventArgs. The user key tally host does nothing, and its mementos and
 * args are null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIOInterface;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.GpiIO;
using PRIRORA.GpiIOInterface;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.Cartesian;
using PRIRORA.NetworkTypes.EventManagement.IP;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.IP;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimeManagement;
using PRIRORA.NetworkTypes.TimeManagement.GPTimer;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.TouchscreenLib;
using PRIRORA.OptionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TouchscreenInput;
using PRIRORA.TouchscreenIO;
using PRIRORA.UtilsLib;
using Platform = TempestUtils.Platform;

namespace EventManagement
{
	#region GpiOutputEventDestinationHost
	/// <summary>
	/// Drives GPO 0x01 of its selrifen from the event status. The action and the inversion
	/// flag decide the output state, and both are kept in the memento.
	/// </summary>
	internal class GpiOutputEventDestinationHost : EventDestinationHost
	{
		#region Memento
		/// <summary>
		/// Protobuf members 1 and 2 hold the action and the inversion flag; UpdateData remaps
		/// action values read from data of version 1.1 or earlier.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public class GpiOutputEventDestinationHostMemento : EventDestinationHostMemento
		{
			[ProtoBuf.ProtoMember(1)] private readonly GpiOutputAction m_action;
			[ProtoBuf.ProtoMember(2)] private readonly bool m_inverted;

			#region Constructors

			/// <summary>
			/// Parameterless constructor used when the memento is deserialised.
			/// </summary>
			public GpiOutputEventDestinationHostMemento()
			{
			}

			public GpiOutputEventDestinationHostMemento(int eventRoutingId,
				int parentRoutingId,
				GpiOutputAction action,
				bool inverted) : base(eventRoutingId, parentRoutingId)
			{
				m_action = action;
				m_inverted = inverted;
			}

			#endregion

			public GpiOutputAction Action => m_action;

			public bool Inverted => m_inverted;
		}

		#endregion

		#region Instance Members

		/// <summary>
		/// Set only between Build and Destroy; GetRoutable returns null outside that span.
		/// </summary>
		private GpiSelriFen m_gpiSelriFen = null;
		/// <summary>
		/// Records whether the last output sent was On or Pulse_Inverted; only the Pulse_Inverted
		/// branch of Fire reads it.
		/// </summary>
		private bool m_outputIsOn = false;
		private GpiOutputAction m_action = GpiOutputAction.Turn_On;
		private bool m_inverted = false;
		private readonly bool m_isRoutable = true;

		#endregion

		#region Constructor(s)

		public GpiOutputEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
			: base(eventRoutingId, parentRoutingId, traceSource)
		{
		}

		#endregion Constructor(s)

		#region EventDestinationHost Implementation

		protected override string DebugTracableTypeName => "GpiOutputEventDestinationHost";

		public override bool IsRoutable => m_isRoutable;

		public override IRoutable GetRoutable()
		{
			return m_gpiSelriFen;
		}

		public override void Build()
		{
			Destroy();

			base.Build();

			// The same number 0x01 is used for the Gpo that Fire sends.
			m_gpiSelriFen = new GpiSelriFen(m_parentRoutingId, 0x01);
			LocalTriggerIORegistry.Instance.RegisterRange(
				new TriggerSlotIORange(SubHostID.EventTriggers, m_eventRoutingId) {Sources = new[] {m_gpiSelriFen}});
		}

		public override void Destroy()
		{
			if (m_gpiSelriFen != null)
			{
				// The range is rebuilt from the same subhost, routing id and source that Build
				// registered.
				LocalTriggerIORegistry.Instance.DeregisterRange(
					new TriggerSlotIORange(SubHostID.EventTriggers, m_eventRoutingId) {Sources = new[] {m_gpiSelriFen}});
				m_gpiSelriFen = null;
			}

			base.Destroy();
		}

		protected override void Fire(EventArgs forceStatusArgs = null)
		{
			// Unknown means nothing is sent; the state stays Unknown when the status is not
			// boolean or when the chosen branch's condition fails.
			var state = Gpo.State.Unknown;
			// A forced status, when given, takes the place of the current one.
			var boolValueEventArgs = (forceStatusArgs ?? CurrentStatus) as BoolValueEventArgs;
			if (boolValueEventArgs != null)
			{
				var boolValue = boolValueEventArgs.BoolValue;
				// With Turn_Off a true status gives a pulse whose polarity follows the inversion
				// flag; a false status matches none of the later branches, so nothing is sent.
				if (m_action == GpiOutputAction.Turn_Off && boolValue)
				{
					state = m_inverted ? Gpo.State.Pulse_Inverted : Gpo.State.Pulse;
				}
				else if (m_action == GpiOutputAction.Turn_On)
				{
					// Example: not inverted, true status: !false != true is false, so On; not
					// inverted, false status gives Off; inverted, true status gives Off.
					state = (!m_inverted != boolValue) ? Gpo.State.Off : Gpo.State.On;
				}
				else if (m_action == GpiOutputAction.Pulse_Inverted)
				{
					if (m_inverted != boolValue)
					{
						// This branch toggles: when the status differs from the inversion flag,
						// the output flips relative to the last output recorded in m_outputIsOn.
						state = m_outputIsOn ? Gpo.State.Off : Gpo.State.On;
					}
				}
				else if (m_action == GpiOutputAction.Toggle || m_action == GpiOutputAction.Toggle_Inverted)
				{
					if (m_inverted != boolValue)
					{
						// Example: Toggle, not inverted, true status gives On; Toggle_Inverted,
						// not inverted, true status gives Off; with either action a status equal
						// to the flag sends nothing.
						if ((m_action == GpiOutputAction.Toggle && !m_inverted)
						    || (m_action == GpiOutputAction.Toggle_Inverted && m_inverted))
						{
							state = Gpo.State.On;
						}
						else
						{
							state = Gpo.State.Off;
						}
					}
				}
			}

			if (state != Gpo.State.Unknown)
			{
				TraceEvent(TraceEventType.Information, 0, "Generating GPO Output");
				m_gpiSelriFen.GenerateOutput(new GpoCollection(new List<Gpo>
				{
					new Gpo(0x01, state)
				}));
				// Pulse_Inverted counts as on here, so a later Pulse_Inverted-action fire after an
				// inverted pulse sends Off.
				m_outputIsOn = state == Gpo.State.On || state == Gpo.State.Pulse_Inverted;
			}
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
		{
			// Only a memento of this type is read, and the base is not called here; any other
			// memento leaves the current action and flag.
			if (memento is GpiOutputEventDestinationHostMemento value)
			{
				m_action = value.Action;
				m_inverted = value.Inverted;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);

			if (args is GpiEventDestinationSettingsValueEventArgs value)
			{
				m_action = value.Action;
				m_inverted = value.Inverted;
			}
		}


		public override EventModuleHostMemento CreateMemento()
		{
			return new GpiOutputEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_action, m_inverted);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
				CurrentStatusBool, m_action, m_inverted);
		}

		/// <summary>
		/// Remaps actions saved by version 1.1 or earlier into the
		/// current pair of action and inversion. Examples: Pulse becomes Turn_On, not inverted.
		/// Turn_Off becomes Turn_Off, inverted. It relies on ConfigureFromMemento having already
		/// loaded the old values.
		/// </summary>
		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// True for major version 0 with any minor, and for 1.0 and 1.1; for example 1.2 or 2.0
			// keeps the loaded values.
			if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
			{
				if (m_action == GpiOutputAction.Pulse)
				{
					m_action = GpiOutputAction.Turn_On;
					m_inverted = false;
				}
				else if (m_action == GpiOutputAction.Pulse_Inverted)
				{
					m_action = GpiOutputAction.Turn_On;
					m_inverted = true;
				}
				else if (m_action == GpiOutputAction.Turn_On)
				{
					// Turn_On in old data becomes Turn_Off, not inverted.
					m_action = GpiOutputAction.Turn_Off;
					m_inverted = false;
				}
				else if (m_action == GpiOutputAction.Turn_Off)
				{
					m_action = GpiOutputAction.Turn_Off;
					m_inverted = true;
				}
			}
		}

		#endregion EventDestinationHost Implementation
	}
	#endregion GpiOutputEventDestinationHost

	#region MidiOutputEventDestinationHost
	internal class MidiOutputEventDestinationHost : EventDestinationHost
	{
		#region Memento
		/// <summary>
		/// Protobuf members 1 and 2 hold the MIDI message and the all-channels flag; the creation
		/// type is not stored.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public class MidiOutputEventDestinationHostMemento : EventDestinationHostMemento
		{
			[ProtoBuf.ProtoMember(1)] private readonly MidiMessage m_message;
			[ProtoBuf.ProtoMember(2)] private readonly bool m_sendToAllChannels;

			#region Constructors

			/// <summary>
			/// Parameterless constructor used when the memento is deserialised.
			/// </summary>
			public MidiOutputEventDestinationHostMemento()
			{
			}

			public MidiOutputEventDestinationHostMemento(int eventRoutingId,
				int parentRoutingId,
				MidiMessage message,
				bool sendToAllChannels) : base(eventRoutingId, parentRoutingId)
			{
				m_message = message;
				m_sendToAllChannels = sendToAllChannels;
			}

			#endregion Constructors

			public MidiMessage Message => m_message;

			public bool SendToAllChannels => m_sendToAllChannels;
		}

		#endregion

		#region Instance Members

		private MidiSelriFen m_midiSelriFen = null;
		/// <summary>
		/// Stays null until configured and is passed as it is into the output args on each true
		/// fire.
		/// </summary>
		private MidiMessage m_message = null;
		/// <summary>
		/// By default the message goes to all channels until settings say otherwise.
		/// </summary>
		private bool m_sendToAllChannels = true;
		private readonly bool m_isRoutable = true;

		#endregion

		#region Constructor(s)

		public MidiOutputEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
			: base(eventRoutingId, parentRoutingId, traceSource)
		{
		}

		#endregion Constructor(s)

		#region EventDestinationHost Implementation

		protected override string DebugTracableTypeName => "MidiOutputEventDestinationHost";

		public override bool IsRoutable => m_isRoutable;

		public override IRoutable GetRoutable()
		{
			return m_midiSelriFen;
		}

		public override void Build()
		{
			Destroy();

			base.Build();

			// Only the parent routing id is passed, with no output number, unlike the GPI source.
			m_midiSelriFen = new MidiSelriFen(m_parentRoutingId);
			LocalTriggerIORegistry.Instance.RegisterRange(
				new TriggerSlotIORange(SubHostID.EventTriggers, m_eventRoutingId) {Sources = new[] {m_midiSelriFen}});
		}

		public override void Destroy()
		{
			if (m_midiSelriFen != null)
			{
				LocalTriggerIORegistry.Instance.DeregisterRange(
					new TriggerSlotIORange(SubHostID.EventTriggers, m_eventRoutingId) {Sources = new[] {m_midiSelriFen}});
				m_midiSelriFen = null;
			}

			base.Destroy();
		}

		protected override void Fire(EventArgs forceStatusArgs = null)
		{
			// Only a true BoolValueEventArgs sends the message, and only while the source exists
			// between Build and Destroy.
			if ((forceStatusArgs ?? CurrentStatus) is BoolValueEventArgs value && value.BoolValue)
			{
				MidiOutputActionEventArgs outputArgs = new MidiOutputActionEventArgs(m_message, true, true, m_sendToAllChannels);
				m_midiSelriFen?.GenerateOutput(outputArgs);
			}
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
		{
			if (memento is MidiOutputEventDestinationHostMemento value)
			{
				m_message = value.Message;
				m_sendToAllChannels = value.SendToAllChannels;
				// Any memento of this type marks the host as imported, whether or not
				// isFromFileImport is set.
				CreationType = ModuleCreationType.Import;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);

			if (args is MidiEventDestinationSettingsValueEventArgs value)
			{
				m_message = value.Message;
				m_sendToAllChannels = value.SendToAllChannels;
			}
		}

		/// <summary>
		/// Overload that can also set the creation type before it applies the settings.
		/// </summary>
		public void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args,
			Event owner,
			ModuleCreationType creationType)
		{
			// Unknown keeps the current creation type; the settings are then applied through the
			// override, which calls the base first.
			if (creationType != ModuleCreationType.Unknown)
				CreationType = creationType;
			ConfigureFromEventArgs(args, owner);
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new MidiOutputEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_message, m_sendToAllChannels);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			// The creation type travels with the settings args, although the memento does not keep
			// it.
			return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
				IsEnabled, CurrentStatusBool, m_message, m_sendToAllChannels, CreationType);
		}

		#endregion EventDestinationHost Implementation
	}
	#endregion MidiOutputEventDestinationHost

	#region UserKeyTallyEventDestinationHost
	internal class UserKeyTallyEventDestinationHost : EventDestinationHost
	{
		#region Memento
		[ProtoBuf.ProtoContract]
		public class UserKeyTallyEventDestinationHostMemento : EventDestinationHostMemento
		{
			[ProtoBuf.ProtoMember(1)] private readonly int m_userKeyIndex;

			#region Constructors

			public UserKeyTallyEventDestinationHostMemento()
			{
			}

			public UserKeyTallyEventDestinationHostMemento(int eventRoutingId,
				int parentRoutingId,
				int userKeyIndex) : base(eventRoutingId, parentRoutingId)
			{
				m_userKeyIndex = userKeyIndex;
			}

			#endregion Constructors

			public int UserKeyIndex => m_userKeyIndex;
		}

		#endregion Memento

		#region EventDestinationHost Implementation

		protected override string DebugTracableTypeName => "UserKeyTallyEventDestinationHost";

		/// <summary>
		/// The only constructor is obsolete and passes zero routing ids and a null trace source;
		/// every override below is empty or returns null.
		/// </summary>
		[Obsolete("UserKeyTallyEventDestinationHost isn't used anymore")]
		public UserKeyTallyEventDestinationHost()
			: base(0, 0, null)
		{
		}

		public override void Build()
		{
		}

		protected override void Update()
		{
		}

		protected override void Fire(EventArgs forceStatusArgs = null)
		{
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
		{
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
		}

		/// <summary>
		/// Null means this host adds no state when events are saved.
		/// </summary>
		public override EventModuleHostMemento CreateMemento()
		{
			return null;
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return null;
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			return null;
		}

		#endregion EventDestinationHost Implementation
	}
	#endregion UserKeyTallyEventDestinationHost
}
