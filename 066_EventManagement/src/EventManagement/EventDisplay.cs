using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using ProtoBuf;

namespace EventManagement
{
	/// <summary>
	/// Assigner function that receives configuration and test commands for event destinations.
	/// </summary>
	internal class EventDestinationDisplay : EventManagerAssignerFunction
	{
		private static readonly SeverityTraceSource SeveritySource = new SeverityTraceSource("EventDestinationDisplay");

		public EventDestinationDisplay(string name, AssignerRegularity regularity, int regular, int subIndex, EventManager eventManager)
			: base(name, regularity, regular, subIndex, DisplayAs.EventDestinationDisplay, eventManager)
		{
		}

		protected override void Input(ValueEventArgs e)
		{
			var configureArgs = e as ConfigureEventDestinationValueEventArgs;
			if (null != configureArgs)
			{
				m_eventManager.ConfigureEventDestination(configureArgs.UniqueId, configureArgs.DestinationUniqueId, configureArgs);
				return;
			}

			var testArgs = e as TestEventDestinationValueEventArgs;
			if (null != testArgs)
			{
				m_eventManager.HideAddin(testArgs.UniqueId, testArgs.DestinationUniqueId, testArgs.On);
			}
		}
	}

	/// <summary>
	/// Assigner function for events.
	/// </summary>
	internal class EventDisplay : EventManagerAssignerFunction
	{
		private static readonly SeverityTraceSource SeveritySource = new SeverityTraceSource("EventDisplay");

		public EventDisplay(string name, AssignerRegularity regularity, int regular, int subIndex, EventManager eventManager)
			: base(name, regularity, regular, subIndex, DisplayAs.EventDisplay, eventManager)
		{
		}
	}

	/// <summary>
	/// Assigner function that receives configuration and test commands for event sources.
	/// </summary>
	internal class EventSourceDisplay : EventManagerAssignerFunction
	{
		public EventSourceDisplay(string name, AssignerRegularity regularity, int regular, int subIndex, EventManager eventManager)
			: base(name, regularity, regular, subIndex, DisplayAs.EventSourceDisplay, eventManager)
		{
		}

		protected override void Input(ValueEventArgs e)
		{
			var configureArgs = e as ConfigureEventSourceValueEventArgs;
			if (null != configureArgs)
			{
				m_eventManager.ConfigureEventSource(configureArgs.UniqueId, configureArgs.SourceUniqueId, configureArgs);
				return;
			}

			var testArgs = e as TestEventSourceValueEventArgs;
			if (null != testArgs)
			{
				m_eventManager.SearchPartition(testArgs.UniqueId, testArgs.SourceUniqueId, testArgs.On);
			}
		}
	}

	class AfvEventDestinationHost : EventDestinationHost
	{
		private const string DebugTracableTypeIdName = @"AfvEventDestinationHost";

		protected PRIRORA.NetworkTypes.AssignerRegularity m_regularity;
		protected int m_regular;
		private bool m_inverted;

		protected Dictionary<NetworkFunctionId, EventAssignerControl> m_eventAssignerControls = new Dictionary<NetworkFunctionId, EventAssignerControl>();

		public AfvEventDestinationHost( int eventControlledRoutingId, int eventIssuerRoutingId, SeverityTraceSource severity)
			: base(eventControlledRoutingId, eventIssuerRoutingId, severity) 
		{
			// The subscription is to a shared viewer and holds this host alive, so
			// PrepareForDeletion must run to detach it.
			PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
		}

		protected override string DebugTracableTypeName { get { return DebugTracableTypeIdName; } }

		public AssignerRegularity Sync { get { return m_regularity; } }
		public int Index { get { return m_regular; } }

		public override void PrepareForDeletion()
		{
			base.PrepareForDeletion();
			// Stop listening for device updates
			PathNumMapViewer.TheViewer.MapChanged -= OnMapChanged;
		}

		/// <summary>
		/// True when the viewer has no display number (-1) for the stored regularity and regular,
		/// meaning the emulator is not in the current map.
		/// </summary>
		private bool ArgumentError()
		{
			return (PathNumMapViewer.TheViewer.GetDisplayNumber(m_regularity, m_regular) == -1);
		}

		// Called when device configuration changes so that we can update ourselves.
		private void OnMapChanged(object sender, AssignerRegularityEventArgs args)
		{
			// Does this subnet contain the emulator, and can it no longer be found?
			if (args.Regularity == m_regularity && ArgumentError())
			{
				// Rebuilding here clears the stored emulator, because Update zeroes it while
				// ArgumentError holds.
				UpdateIfAllowed();

				// Let EventManager know that we might now be able to fire properly.
				EventManager.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
			}
		}
		
		protected override void Update()
		{
			// Destroy runs first so the controls from the previous configuration are released
			// before new ones are added. Without it, Add would throw on a repeated
			// NetworkFunctionId.
			Destroy();
			base.Update();

			// Check that when we update we have not been removed from the system.
			if (ArgumentError())
			{
				// An emulator missing from the map is forgotten. The zero values then fail the
				// check below, so no control is created and the next memento saves zeros.
				m_regularity = 0;
				m_regular = 0;
			}

			// A zero regularity means no emulator is set. Regulars below the regularity's Min are
			// likewise treated as unset.
			if (m_regularity != (PRIRORA.NetworkTypes.AssignerRegularity)0 && m_regular >= m_regularity.Min())
			{
				// There is only ever one emulator here. The loop shape matches
				// FaderEventDestinationHost.Update, which can target many.
				var indices = new[] { m_regular };

				foreach (var index in indices)
				{
					// Store the function prototype for the selected emulator:
					var id = new NetworkFunctionId(@"AFVFire", m_regularity, index, 0, AssignerFunctionLocation.Settings);

					// Create a destination with our parent's routing id, and AFV Fire settings screen
					var ev2 = new EventAssignerControl(new ControlId(DebugTracableTypeIdName + index.ToString(), AssignerRegularity.Destination, m_eventRoutingId, m_parentRoutingId));

					// Link it to the emulator
					Assigner.TheAssigner.AssignById(ev2, id, AssignerFunctionLocation.Settings);

					// Remember that we've done this, so we can clean it up later
					m_eventAssignerControls.Add(id, ev2);
				}
			}
		}

		/// <summary>
		/// Controls are only prepared for destruction here, not destroyed. The dictionary is
		/// cleared so Update can add fresh entries under the same ids.
		/// </summary>
		public override void Destroy()
		{
			// Clean up our assigner controls (but do not destroy them as they are also in m_destinationEventAssigners
			foreach (EventAssignerControl ev in m_eventAssignerControls.Values)
			{
				ev.PrepareForDestroy();
			}
			m_eventAssignerControls.Clear();

			base.Destroy();
		}

		public void ConfigureAfvFireModule(AssignerRegularity emulatorSubnet, int emulatorNumber)
		{
			// Nothing is rebuilt unless the subnet or number actually changes. Setting only the
			// invert flag therefore leaves the existing controls in place.
			if ((m_regularity != emulatorSubnet) || (m_regular != emulatorNumber))
			{
				// Store new values - these will be put into the event memento when the event is saved
				m_regular = emulatorNumber;
				m_regularity = emulatorSubnet;
				UpdateIfAllowed();
			}
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			var mem = memento as AfvEventDestinationHostMemento;
			if (null != mem)
			{
				m_inverted = mem.Inverted;

				ConfigureAfvFireModule(mem.Regularity, mem.Regular);
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);

			var fireEventArgs = args as AfvEventDestinationSettingsValueEventArgs;
			if (null != fireEventArgs)
			{
				m_inverted = fireEventArgs.Inverted;

				ConfigureAfvFireModule(fireEventArgs.Regularity, fireEventArgs.Regular);
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new AfvEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular, m_inverted);
		}

		public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_regularity, m_regular, m_inverted);
		}
		public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			// Zeros are used so a duplicated event is not linked to the same emulator. Only the
			// enabled state, status and invert flag are copied.
			return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, 0, 0, m_inverted);
		}

		protected override void Fire(EventArgs forceStatusArgs = null)
		{
			// A forced status wins over the current status. Any status that is not a
			// BoolValueEventArgs makes this a no-op.
			var statusArgs = (forceStatusArgs ?? this.CurrentStatus) as BoolValueEventArgs;
			if (null != statusArgs)
			{
				// Handle the Invert option
				var flag = statusArgs.BoolValue;
				if (m_inverted)
				{
					flag = !flag;
				}

				foreach (var pair in m_eventAssignerControls)
				{
					// Every On or Off is followed by Release, which gives the fire control a
					// press-and-release each time the event fires.
					pair.Value.Send(flag ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
					pair.Value.Send(SwitchValueEventArgs.Release);
				}
			}
		}

		// The new-style destination has quite a few values to preserve.
		[ProtoContract]
		public class AfvEventDestinationHostMemento : EventDestinationHostMemento
		{
			// Order of this is important. Never delete a field. Just add them to the end.

			[ProtoMember(1)]
			readonly AssignerRegularity m_regularity;

			[ProtoMember(2)]
			readonly int m_regular;

			[ProtoMember(3)]
			readonly bool m_inverted;

			/// <summary>
			/// Protobuf requires a default constructor
			/// </summary>
			public AfvEventDestinationHostMemento() { }

			public AfvEventDestinationHostMemento(int controlRoutingId, int issuerRoutingId, AssignerRegularity emulatorSubnet, int emulatorNumber, bool inverted)
				: base(controlRoutingId, issuerRoutingId)
			{
				m_regularity = emulatorSubnet;
				m_regular = emulatorNumber;
				m_inverted = inverted;
			}

			public AssignerRegularity Regularity { get { return m_regularity; } }
			public int Regular { get { return m_regular; } }
			public bool Inverted { get { return m_inverted; } }
		}
	}

	/// <summary>
	///  This event will fire a CUE action in the CUE tool.
	/// </summary>
	class CueInputActionEventDestinationHost : EventDestinationHost
	{
		protected int m_cueUniqueId;
		protected int m_inputActionIndex;
		protected InputAction m_iaToFire;

		public CueInputActionEventDestinationHost(int eventControlledRoutingId, int eventIssuerRoutingId, SeverityTraceSource severity)
			: base(eventControlledRoutingId, eventIssuerRoutingId, severity)
		{
			m_cueUniqueId = 0;
			m_inputActionIndex = 0;
		}

		protected override string DebugTracableTypeName { get { return "CueInputActionEventDestinationHost"; } }

		public int CueUniqueId { get { return m_cueUniqueId; } }
		public int InputActionIndex { get { return m_inputActionIndex; } }

		/// <summary>
		/// Returns null when no IOActionProvider is registered, or when the provider finds no match
		/// for this cue id and index.
		/// </summary>
		protected InputAction FindInputAction()
		{
			if (EventManager.Instance.IOActionProvider != null)
			{
				return EventManager.Instance.IOActionProvider.FindInputAction(m_cueUniqueId, m_inputActionIndex);
			}
			return null;
		}

		protected override void Update()
		{
			Destroy();

			base.Update();

			// The action is cached here; Fire uses it.
			m_iaToFire = FindInputAction();
		}

		/// <summary>
		/// Only a true status fires. False, a missing status or no cached action does nothing, so
		/// there is no release step as in the AFV host.
		/// </summary>
		protected override void Fire(EventArgs forceStatusArgs = null)
		{
			if (null != m_iaToFire)
			{
				// Only fire if the fire bit is true...
				var fire = false;

				var statusArgs = (forceStatusArgs ?? this.CurrentStatus) as BoolValueEventArgs;

				if (null != statusArgs)
				{
					fire = statusArgs.BoolValue;
				}

				if (fire)
					m_iaToFire.Fire(null);
			}

		}

		public void ConfigureCueModule(int uniqueId, int index)
		{
			if (m_cueUniqueId != uniqueId || m_inputActionIndex != index)
			{
				// Destroy runs before the new ids are stored, so cleanup sees the old
				// configuration.
				Destroy();
				m_cueUniqueId = uniqueId;
				m_inputActionIndex = index;
				UpdateIfAllowed();

			}

		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			var mem = memento as CueEventDestinationHostMemento;
			if (null != mem)
			{
				ConfigureCueModule(mem.CueUniqueId, mem.InputIndex);
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);

			var cueEventArgs = args as CueEventDestinationSettingsValueEventArgs;
			if (null != cueEventArgs)
			{
				ConfigureCueModule(cueEventArgs.CueUniqueId, cueEventArgs.InputActionIndex);
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new CueEventDestinationHostMemento(
				m_eventRoutingId,
				m_parentRoutingId,
				m_cueUniqueId,
				m_inputActionIndex);
		}

		public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_cueUniqueId, m_inputActionIndex);
		}

		public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			// Cue id and index are zeroed so a duplicated event does not point at the same cue
			// action.
			return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, 0, 0);
		}


		[ProtoContract]
		public class CueEventDestinationHostMemento : EventDestinationHostMemento
		{
			[ProtoMember(1)]
			readonly int m_uniqueId;
			[ProtoMember(2)]
			readonly int m_inputIndex;

			/// <summary>
			/// Protobuf requires a default constructor
			/// </summary>
			public CueEventDestinationHostMemento() { }

			public CueEventDestinationHostMemento(int controlRoutingId, int issuerRoutingId, int uniqueId, int inputIndex)
				: base(controlRoutingId, issuerRoutingId)
			{
				m_uniqueId = uniqueId;
				m_inputIndex = inputIndex;
			}

			public int CueUniqueId { get { return m_uniqueId; } }
			public int InputIndex { get { return m_inputIndex; } }
		}
	}

	/// <summary>
	/// This Event Destination was originally used for the Virtual Faders. When triggered it
	/// sends a gain level to the fader gain settings of the selected emulator(s).
	/// </summary>
	class FaderEventDestinationHost : EventDestinationHost
	{
		private const string DebugTracableTypeIdName = @"FaderEventDestinationHost";

		protected AssignerRegularity m_regularity;
		protected int m_regular;
		protected bool m_ignoreRegular;

		protected Dictionary<NetworkFunctionId, EventAssignerControl> m_eventAssignerControls = new Dictionary<NetworkFunctionId, EventAssignerControl>();

		// Level to fire when the destination is triggered
		double m_inputValue = -85.0;
		protected FaderDestinationOption m_option;

		// Dirty code - the event should refer to each fader gain settings 1..8 as 0..7
		// so we will have to rejig our numbers to get ascending stepped levels
		protected int m_faderIndex;

		public FaderEventDestinationHost(int eventControlledRoutingId, int eventIssuerRoutingId, SeverityTraceSource severity)
			: base(eventControlledRoutingId, eventIssuerRoutingId, severity) 
		{
			m_option = FaderDestinationOption.Gain;
		}

		protected override string DebugTracableTypeName { get { return DebugTracableTypeIdName; } }

		protected override void Update()
		{
			Destroy();

			base.Update();

			// With m_ignoreRegular set, m_regular is not used and every regular of the regularity
			// receives a control.
			IEnumerable<int> indices = new[] { m_regular };

			if (m_ignoreRegular)
			{
				indices = m_regularity.AllRegulars();	// this is a complete list of valid regulars
			}

			foreach (var index in indices)
			{
				// Skip unset emulator
				if (m_regularity != (PRIRORA.NetworkTypes.AssignerRegularity)0 && index >= m_regularity.Min())
				{
					// Dirty code - the event should refer to each fader gain settings 1..8 as 0..7
					// so we will have to rejig our numbers to get ascending stepped levels
					var addend = (m_faderIndex == 0) ? "" : (m_faderIndex + 1).ToString();

					// The index is part of the key, so each emulator gets one entry. Duplicate
					// indices from AllRegulars would make Add throw.
					var id = new NetworkFunctionId("FaderGain" + addend, m_regularity, index, 0, AssignerFunctionLocation.Input);

					// Create a destination with our parent's routing id, and GainService input 
					var ev2 = new EventAssignerControl(new ControlId(DebugTracableTypeIdName + index.ToString(), AssignerRegularity.Destination, m_eventRoutingId, m_parentRoutingId));

					// Link it to the emulator
					Assigner.TheAssigner.AssignById(ev2, id, AssignerFunctionLocation.Input);

					// Remember that we've done this, so we can clean it up later
					m_eventAssignerControls.Add(id, ev2);
				}
			}
		}

		public override void Destroy()
		{
			// Clean up our assigner controls (but do not destroy them as they are also in m_destinationEventAssigners
			foreach (EventAssignerControl ev in m_eventAssignerControls.Values)
			{
				ev.PrepareForDestroy();
			}
			m_eventAssignerControls.Clear();

			base.Destroy();
		}

		/// <summary>
		/// Only the true edge sends the level. A false status leaves the faders where they are.
		/// </summary>
		protected override void Fire(EventArgs forceStatusArgs = null)
		{
			var statusArgs = (forceStatusArgs ?? this.CurrentStatus) as BoolValueEventArgs;
			if (null != statusArgs)
			{
				if (statusArgs.BoolValue)
				{
					foreach (var pair in m_eventAssignerControls)
					{
						pair.Value.Send(new RealValueEventArgs(m_inputValue));
					}
				}
			}
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			var mem = memento as FaderEventDestinationHostMemento;
			if (null != mem)
			{
				// Every setting is restored before UpdateIfAllowed, so the rebuild sees a
				// consistent configuration.
				m_regularity = mem.Regularity;
				m_regular = mem.Regular;
				m_ignoreRegular = mem.IgnoreRegular;
				m_faderIndex = mem.FaderIndex;
				m_inputValue = mem.GainValue;
				m_option = mem.Option;

				UpdateIfAllowed();
			}
		}

		public override void ConfigureFromEventArgs(PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs args, Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);

			var faderEventArgs = args as FaderEventDestinationSettingsValueEventArgs;
			if (null != faderEventArgs)
			{
				m_regularity = faderEventArgs.Regularity;
				m_regular = faderEventArgs.Regular;
				m_ignoreRegular = faderEventArgs.IgnoreRegular;
				m_faderIndex = faderEventArgs.FaderIndex;
				m_inputValue = faderEventArgs.GainValue;
				m_option = faderEventArgs.Option;

				UpdateIfAllowed();
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new FaderEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular, m_ignoreRegular, m_faderIndex, m_inputValue, m_option);
		}

		public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new FaderEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_regularity, m_regular, m_ignoreRegular, m_faderIndex, m_inputValue, m_option);
		}

		/// <summary>
		/// Memento for the fader event destination
		/// </summary>
		[ProtoContract]
		public class FaderEventDestinationHostMemento : EventDestinationHostMemento
		{
			// Order of this is important. Never delete a field. Just add them to the end.
			[ProtoMember(1)]
			readonly AssignerRegularity m_regularity;
			[ProtoMember(2)]
			readonly int m_regular;
			[ProtoMember(3)]
			readonly bool m_ignoreRegular;
			[ProtoMember(4)]
			readonly int m_faderIndex;
			[ProtoMember(5)]
			readonly double m_gainValue;
			[ProtoMember(6)]
			readonly FaderDestinationOption m_option;

			/// <summary>
			/// Protobuf requires a default constructor
			/// </summary>
			public FaderEventDestinationHostMemento() { }

			public FaderEventDestinationHostMemento(int controlRoutingId, int issuerRoutingId, AssignerRegularity emulatorregularity, int emulatorNumber,
				bool ignoreEmulator, int faderIndex, double gainValue, FaderDestinationOption option) :
				base(controlRoutingId, issuerRoutingId)
			{
				m_regularity = emulatorregularity;
				m_regular = emulatorNumber;
				m_ignoreRegular = ignoreEmulator;
				m_faderIndex = faderIndex;
				m_gainValue = gainValue;
				m_option = option;
			}

			public AssignerRegularity Regularity { get { return m_regularity; } }
			public int Regular { get { return m_regular; } }
			public bool IgnoreRegular { get { return m_ignoreRegular; } }
			public int FaderIndex { get { return m_faderIndex; } }
			public double GainValue { get { return m_gainValue; } }
			public FaderDestinationOption Option { get { return m_option; } }
		}
	}
}
