/*
 * Drives a single GPO entry, number 1, from the trigger status according to the configured action
 * and invert flag. Build recreates and registers the GpiSelriFen source; Destroy deregisters and
 * clears it. Fire maps the status to a Gpo.State, sends it, and records whether the output is now
 * closed so Toggle can flip it. UpdateData rewrites actions saved by earlier versions.
 */
using System.Collections.Generic;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.GpiIO;
using PRIRORA.ConsoleIO;

namespace EventManagement
{
	/// <summary>
	/// The actions to take when a(n) trigger is pressed
	/// </summary>
	internal class ViewContext : EventDestinationHost
	{
		/// <summary>
		/// The source the output signal is generated on
		/// </summary>
		private GpiSelriFen m_selriFen;

		/// <summary>
		/// Remember the previous output so toggling knows which way to switch
		/// </summary>
		private bool m_lastClosed;

		/// <summary>
		/// What to do with the line
		/// </summary>
		private GpiOutputAction m_action;

		/// <summary>
		/// Whether to invert the output signal
		/// </summary>
		private bool m_inverted;

		/// <summary>
		/// With Trigger and no inversion, the output closes while the status is true and opens when
		/// it is false.
		/// </summary>
		public ViewContext(int eventRoutingId, int parentRoutingId)
			: base(eventRoutingId, parentRoutingId)
		{
			m_action = GpiOutputAction.Trigger;
			m_inverted = false;
		}

		public override IRoutable GetRoutable()
		{
			return m_selriFen;
		}

		public override void Build()
		{
			Destroy();

			base.Build();

			// The selrifen is recreated on every build and registered under the logic trigger
			// range for this event.
			m_selriFen = new GpiSelriFen(m_parentRoutingId, 1);

			LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.LogicTrigger, m_eventRoutingId)
			{
				Sources = new[] { m_selriFen }
			});
		}

		public override void Destroy()
		{
			if (m_selriFen != null)
			{
				LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.LogicTrigger, m_eventRoutingId)
				{
					Sources = new[] { m_selriFen }
				});

				m_selriFen = null;
			}

			base.Destroy();
		}

		/// <summary>
		/// Called when the trigger receives an indication to, well, fire!
		/// </summary>
		protected override void Fire()
		{
			// Off means send nothing: any path that leaves it skips sending and keeps the
			// last-closed memory unchanged.
			Gpo.State output = Gpo.State.Off;

			if (CurrentStatus is BoolValueEventArgs)
			{
				bool on = (CurrentStatus as BoolValueEventArgs).BoolValue;

				if (m_action == GpiOutputAction.Strobe && on)
				{
					// Strobe acts only on a true status; the invert flag picks Waning instead of
					// Waxing and does not change which status acts.
					output = m_inverted ? Gpo.State.Waning : Gpo.State.Waxing;
				}
				else if (m_action == GpiOutputAction.Trigger)
				{
					// Example: a true status without inversion gives true XOR false, so Closed;
					// with inversion the same status gives Open.
					output = on ^ m_inverted ? Gpo.State.Closed : Gpo.State.Open;
				}
				else if (m_action == GpiOutputAction.Toggle)
				{
					// Toggle acts on a true status when not inverted and on a false one when
					// inverted, flipping relative to the last output sent.
					if (m_inverted != on)
					{
						output = m_lastClosed ? Gpo.State.Open : Gpo.State.Closed;
					}
				}
				else if (m_action == GpiOutputAction.Open || m_action == GpiOutputAction.Close)
				{
					if (m_inverted != on)
					{
						// Example: Open, not inverted, true status gives Closed; Close, not
						// inverted, true status gives Open; inversion swaps both and makes the
						// false status the one that acts.
						output = m_action == GpiOutputAction.Open && !m_inverted ||
						         m_action == GpiOutputAction.Close && m_inverted
							? Gpo.State.Closed
							: Gpo.State.Open;
					}
				}
			}

			if (output != Gpo.State.Off)
			{
				m_selriFen.GenerateOutput(new GpoCollection(new List<Gpo> { new Gpo(1, output) }));

				// Waning counts as closed as well as Closed, so a Toggle after an inverted strobe
				// sends Open.
				m_lastClosed = output == Gpo.State.Closed || output == Gpo.State.Waning;
			}
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			ContextConverter memento1 = memento as ContextConverter;

			if (memento1 != null)
			{
				m_action = memento1.Action;
				m_inverted = memento1.Inverted;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
		{
			GpiEventDestinationSettingsValueEventArgs eventArgs = args as GpiEventDestinationSettingsValueEventArgs;

			if (eventArgs != null)
			{
				m_action = eventArgs.Action;
				m_inverted = eventArgs.Inverted;
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new ContextConverter(m_eventRoutingId, m_parentRoutingId, m_action, m_inverted);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_action,
				m_inverted);
		}

		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// The branches form an else-if chain, so each action is remapped at most once: a saved
			// Toggle becomes inverted Trigger and is not remapped again to Strobe.
			if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
			{
				if (m_action == GpiOutputAction.ToggleTrigger)
				{
					m_action = GpiOutputAction.Trigger;
					m_inverted = false;
				}
				else if (m_action == GpiOutputAction.Toggle)
				{
					m_action = GpiOutputAction.Trigger;
					m_inverted = true;
				}
				else if (m_action == GpiOutputAction.Trigger)
				{
					m_action = GpiOutputAction.Strobe;
					m_inverted = false;
				}
				else if (m_action == GpiOutputAction.Strobe)
				{
					m_action = GpiOutputAction.Strobe;
					m_inverted = true;
				}
			}
		}

		/// <summary>
		/// Protobuf contract storing the action and the invert flag as members 1 and 2.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public class ContextConverter : EventDestinationHostMemento
		{
			[ProtoBuf.ProtoMember(1)] private readonly GpiOutputAction m_action;

			[ProtoBuf.ProtoMember(2)] private readonly bool m_inverted;

			public ContextConverter()
			{
			}

			public ContextConverter(int eventRoutingId, int parentRoutingId, GpiOutputAction action, bool inverted)
				: base(eventRoutingId, parentRoutingId)
			{
				m_action = action;
				m_inverted = inverted;
			}

			public GpiOutputAction Action
			{
				get { return m_action; }
			}

			public bool Inverted
			{
				get { return m_inverted; }
			}
		}
	}
}
