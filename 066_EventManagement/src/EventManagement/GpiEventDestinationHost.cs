/*
 * Drives one GPO output from the boolean state of an event. Build makes a selrifen for the parent
 * routing id and registers it as the single source of a trigger range under Destination_Rule and
 * this event's routing id. Destroy deregisters a matching range and drops the source. Fire works
 * out a Gpo.State from m_action, m_inverted, the current bool and, for toggling, the last output
 * it sent. The configure methods only copy the action and inversion and do not rebuild.
 */
using System.Collections.Generic;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;

namespace EventManagement
{
	/// <summary>
	/// Drives a single GPO on its own selrifen, registered as a destination-rule trigger range
	/// under this event's routing id.
	/// </summary>
	internal class GpiEventDestinationHost : EventDestinationHost
	{
		private GpiSelriFen m_source;
		/// <summary>
		/// Records whether the last output sent was On or PulseOn; only the toggle action reads it.
		/// </summary>
		private bool m_outputOn;
		private GpiOutputAction m_action;
		private bool m_inverted;

		public GpiEventDestinationHost(int eventRoutingId, int parentRoutingId)
			: base(eventRoutingId, parentRoutingId)
		{
			m_action = GpiOutputAction.Latch_Preserve_Last;
			m_inverted = false;
		}

		public override IRoutable GetRoutable()
		{
			return m_source;
		}

		public override void Build()
		{
			Destroy();
			base.Build();
			m_source = new GpiSelriFen(m_parentRoutingId, 1);
			LocalTriggerIORegistry instance = LocalTriggerIORegistry.Instance;
			TriggerSlotIORange triggerSlotIORange = new TriggerSlotIORange(SubHostID.Destination_Rule, m_eventRoutingId);
			GpiSelriFen[] sources = new GpiSelriFen[1] { m_source };
			triggerSlotIORange.Sources = sources;
			instance.RegisterRange(triggerSlotIORange);
		}

		public override void Destroy()
		{
			if (m_source != null)
			{
				LocalTriggerIORegistry instance = LocalTriggerIORegistry.Instance;
				// A new range with the same sub-host, routing id and source is built for
				// deregistration, so m_source must still hold the registered instance here.
				TriggerSlotIORange triggerSlotIORange = new TriggerSlotIORange(SubHostID.Destination_Rule, m_eventRoutingId);
				GpiSelriFen[] sources = new GpiSelriFen[1] { m_source };
				triggerSlotIORange.Sources = sources;
				instance.DeregisterRange(triggerSlotIORange);
				m_source = null;
			}
			base.Destroy();
		}

		protected override void Fire()
		{
			Gpo.State state = Gpo.State.Either;
			if (CurrentStatus is BoolValueEventArgs)
			{
				bool flag = (CurrentStatus as BoolValueEventArgs).BoolValue;
				if (m_action == GpiOutputAction.SR_Mismatch && flag)
				{
					// SR_Mismatch acts only on a true state: Off when not inverted, PulseOn when
					// inverted. A false state matches none of the later branches, so nothing is
					// sent.
					state = ((m_inverted ^ true) ? Gpo.State.Off : Gpo.State.PulseOn);
				}
				else if (m_action == GpiOutputAction.Latch_Preserve_Last)
				{
					// Latch follows the state, reversed by inversion: not inverted, true gives On
					// and false gives PulseOff; inverted, true gives PulseOff and false gives On.
					state = ((!m_inverted ^ flag) ? Gpo.State.PulseOff : Gpo.State.On);
				}
				else if (m_action == GpiOutputAction.Toggle_Rising_Edge)
				{
					// The edge counts only when the state differs from m_inverted, so a
					// non-inverted host toggles on true and an inverted one toggles on false.
					if (m_inverted != flag)
					{
						state = ((!m_outputOn) ? Gpo.State.On : Gpo.State.PulseOff);
					}
				}
				else if (m_action == GpiOutputAction.Pulse_Rising_Edge || m_action == GpiOutputAction.Pulse_Falling_Edge)
				{
					if (m_inverted != flag)
					{
						// For example, Pulse_Rising_Edge, not inverted, with a true state gives
						// On; Pulse_Falling_Edge, not inverted, with a true state gives PulseOff.
						state = ((m_action == GpiOutputAction.Pulse_Rising_Edge && !m_inverted) || (m_action == GpiOutputAction.Pulse_Falling_Edge && m_inverted) ? Gpo.State.On : Gpo.State.PulseOff);
					}
				}
			}
			// Output is sent and m_outputOn updated only when a branch above chose a nonzero
			// state.
			if (state != 0)
			{
				m_source.GenerateOutput(new GpoCollection(new List<Gpo>
				{
					new Gpo(1, state)
				}));
				m_outputOn = state == Gpo.State.On || state == Gpo.State.PulseOn;
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			GpiEventDestinationHostMemento gpiMemento = memento as GpiEventDestinationHostMemento;
			if (gpiMemento != null)
			{
				m_action = gpiMemento.Action;
				m_inverted = gpiMemento.Inverted;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			GpiEventDestinationSettingsValueEventArgs gpiEventDestinationSettingsValueEventArgs = args as GpiEventDestinationSettingsValueEventArgs;
			if (gpiEventDestinationSettingsValueEventArgs != null)
			{
				m_action = gpiEventDestinationSettingsValueEventArgs.Action;
				m_inverted = gpiEventDestinationSettingsValueEventArgs.Inverted;
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new GpiEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_action, m_inverted);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_action, m_inverted);
		}

		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// Remaps actions saved at version 1.1 or earlier; the else-if chain makes each saved
			// value map exactly once, since separate ifs would carry Latch on into the SR_Mismatch
			// case.
			if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
			{
				if (m_action == GpiOutputAction.PulseOn)
				{
					m_action = GpiOutputAction.Latch_Preserve_Last;
					m_inverted = false;
				}
				else if (m_action == GpiOutputAction.Toggle_Rising_Edge)
				{
					m_action = GpiOutputAction.Latch_Preserve_Last;
					m_inverted = true;
				}
				else if (m_action == GpiOutputAction.Latch_Preserve_Last)
				{
					m_action = GpiOutputAction.SR_Mismatch;
					m_inverted = false;
				}
				else if (m_action == GpiOutputAction.SR_Mismatch)
				{
					m_action = GpiOutputAction.SR_Mismatch;
					m_inverted = true;
				}
			}
		}

		[ProtoBuf.ProtoContract]
		public class GpiEventDestinationHostMemento : EventDestinationHostMemento
		{
			[ProtoBuf.ProtoMember(1)]
			private readonly GpiOutputAction m_action;
			[ProtoBuf.ProtoMember(2)]
			private readonly bool m_inverted;

			public GpiOutputAction Action => m_action;

			public bool Inverted => m_inverted;

			public GpiEventDestinationHostMemento()
			{
			}

			public GpiEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, GpiOutputAction action, bool inverted)
				: base(eventRoutingId, parentRoutingId)
			{
				m_action = action;
				m_inverted = inverted;
			}
		}
	}
}
