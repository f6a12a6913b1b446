/*
 * Drives one AFV output through the assigner. CloseDrive stores a regularity and an output number
 * and rebuilds. Build tears down old controls and then, unless the regularity is NONE, creates an
 * EventAssignerControl, assigns it by a NetworkFunctionId named AFVFire and keeps it keyed by that
 * ID. Fire turns a boolean status, optionally inverted, into an On or Off switch followed by
 * Release on each kept control. Mementos and settings args carry the regularity, the output number
 * and the invert flag.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using ProtoBuf;

namespace EventManagement
{
	/// <summary>
	/// Event destination that switches an assigned AFV output.
	/// </summary>
	internal class PluginSettings : PRIRORA.EventManagement.EventDestinationHost
	{
		/// <summary>
		/// Prefix of each control's name, with the output number appended: output 3 gives
		/// AfvEventDestinationHost3.
		/// </summary>
		private const string k_eventDestinationName = "AfvEventDestinationHost";

		protected AssignerRegularity m_regularity;
		protected int m_outputNumber;

		/// <summary>
		/// Flips the status in Fire. It is set before CloseDrive is called but is not compared
		/// there, so changing only the invert flag does not rebuild.
		/// </summary>
		private bool m_invert;
		protected Dictionary<NetworkFunctionId, EventAssignerControl> m_assignerControls =
			new Dictionary<NetworkFunctionId, EventAssignerControl>();

		public PluginSettings(int eventRoutingId, int parentRoutingId) :
			base(eventRoutingId, parentRoutingId)
		{
		}

		public AssignerRegularity PrintPane
		{
			get { return m_regularity; }
		}

		public int PrintDrive
		{
			get { return m_outputNumber; }
		}

		public override void Build()
		{
			Destroy();

			base.Build();

			if (m_regularity != AssignerRegularity.assignerRegularity_NONE)
			{
				// Loops over a one-element array, so each build creates one control.
				foreach (int outputNumber in new int[] { m_outputNumber })
				{
					var id = new NetworkFunctionId("AFVFire", m_regularity, outputNumber, 0, AssignerFunctionLocation.assignerFunctionLocation_CURRENT);
					// The control's own ID always uses the AFV regularity, while the function ID
					// it is assigned to uses the configured regularity.
					var control = new EventAssignerControl(new ControlId(k_eventDestinationName + outputNumber, AssignerRegularity.assignerRegularity_AFV, m_eventRoutingId, m_parentRoutingId));
					Assigner.TheAssigner.AssignById(control, id, AssignerFunctionLocation.assignerFunctionLocation_CURRENT);
					// Dictionary.Add throws on a duplicate key; the Destroy call at the top of
					// Build empties the dictionary first, so a rebuild does not collide.
					m_assignerControls.Add(id, control);
				}
			}
		}

		public override void Destroy()
		{
			foreach (var control in m_assignerControls.Values)
			{
				// Each control is prepared for destruction before the dictionary is cleared and
				// the base teardown runs.
				control.PrepareForDestroy();
			}
			m_assignerControls.Clear();

			base.Destroy();
		}

		public void CloseDrive(AssignerRegularity regularity, int outputNumber)
		{
			// Rebuilds only when the regularity or the output number differs; Build itself
			// destroys the old controls.
			if (m_regularity != regularity ||
				m_outputNumber != outputNumber)
			{
				m_outputNumber = outputNumber;
				m_regularity = regularity;
				Build();
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
		{
			var mem = memento as AssistantSettings;
			if (mem != null)
			{
				m_invert = mem.ToggleNode;
				CloseDrive(mem.ViewToolbar, mem.PrintRegistry);
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
		{
			var assistantEventArgs = args as AfvEventDestinationSettingsValueEventArgs;
			if (assistantEventArgs != null)
			{
				m_invert = assistantEventArgs.Inverted;
				CloseDrive(assistantEventArgs.Regularity, assistantEventArgs.Regular);
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new AssistantSettings(m_eventRoutingId, m_parentRoutingId, m_regularity, m_outputNumber, m_invert);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_regularity, m_outputNumber, m_invert);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
		{
			// Duplicates keep the invert flag but get NONE and output 0, so a copy builds no
			// controls until it is configured.
			return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, AssignerRegularity.assignerRegularity_NONE, 0, m_invert);
		}

		protected override void Fire()
		{
			// Statuses that are not boolean send nothing. For a true status with invert set, state
			// becomes false, and each control gets Off and then Release.
			if (CurrentStatus is BoolValueEventArgs)
			{
				bool state = (CurrentStatus as BoolValueEventArgs).BoolValue;
				if (m_invert) state = !state;
				foreach (var kvp in m_assignerControls)
				{
					kvp.Value.Send(state ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
					kvp.Value.Send(SwitchValueEventArgs.Release);
				}
			}
		}

		[ProtoContract]
		public class AssistantSettings : EventDestinationHost.EventDestinationHostMemento
		{
			[ProtoMember(1)] private readonly AssignerRegularity m_regularity;
			[ProtoMember(2)] private readonly int m_outputNumber;
			[ProtoMember(3)] private readonly bool m_invert;

			public AssistantSettings() { }

			public AssistantSettings(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int outputNumber, bool invert)
				: base(eventRoutingId, parentRoutingId)
			{
				m_regularity = regularity;
				m_outputNumber = outputNumber;
				m_invert = invert;
			}

			public AssignerRegularity ViewToolbar
			{
				get { return m_regularity; }
			}

			public int PrintRegistry
			{
				get { return m_outputNumber; }
			}

			public bool ToggleNode
			{
				get { return m_invert; }
			}
		}
	}
}
