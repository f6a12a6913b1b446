/*
 * Build creates the output object for the parent routing id and registers it in a one-element
 * range under the GPI output destinations sub-host and this host's event routing id. Destroy
 * deregisters it with an equal range and drops it. Fire converts the current boolean status into a
 * Gpo state from the action and inversion flag, and sends the state only when it is not Normal.
 * For the toggle action the last state sent is remembered, so each active input flips the output.
 * UpdateData remaps actions from older saved data to the current action set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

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
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace EventManagement
{
	/// <summary>
	/// Event destination that drives one general-purpose output line through a selrifen
	/// registered with the local trigger IO registry.
	/// </summary>
	internal class GpiOutputEventDestinationHost : EventDestinationHost
	{
		/// <summary>
		/// Null until Build and after Destroy; GetRoutable returns this field, and Fire needs it
		/// set.
		/// </summary>
		private GpiSelriFen m_selriFen;

		/// <summary>
		/// True after the last output sent was NormallyClosed or InvertedFlash; only Toggle reads
		/// it.
		/// </summary>
		private bool m_outputActive = false;

		private GpiOutputAction m_action;

		/// <summary>
		/// For Flash it selects the inverted flash state; for OnOff and the toggles it flips which
		/// input value counts as active.
		/// </summary>
		private bool m_inverted;

		private readonly bool m_isRoutable = true;

		public GpiOutputEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
			: base(eventRoutingId, parentRoutingId, traceSource)
		{
			m_action = GpiOutputAction.OnOff;
			m_inverted = false;
		}

		protected override string DebugTracableTypeName => "GpiOutputEventDestinationHost";

		public override bool IsRoutable => m_isRoutable;

		public override IRoutable GetRoutable()
		{
			return m_selriFen;
		}

		public override void Build()
		{
			Destroy();
			base.Build();

			// create external objects
			m_selriFen = new GpiSelriFen(m_parentRoutingId, 1);

			// register with console IO
			LocalTriggerIORegistry triggerSlotIORegistry = LocalTriggerIORegistry.Instance;
			// The range holds exactly one source, this host's output object, keyed by sub-host id
			// and event routing id.
			triggerSlotIORegistry.RegisterRange(new TriggerSlotIORange(SubHostID.GpiOutputDestinations,
				m_eventRoutingId) { Sources = new GpiSelriFen[1] { m_selriFen } });
		}

		public override void Destroy()
		{
			// destroy external objects
			if (m_selriFen != null)
			{
				// deregister from console IO
				LocalTriggerIORegistry triggerSlotIORegistry = LocalTriggerIORegistry.Instance;
				// Deregistration builds a new range with the same key and source as the one
				// registered in Build.
				triggerSlotIORegistry.DeregisterRange(new TriggerSlotIORange(SubHostID.GpiOutputDestinations,
					m_eventRoutingId) { Sources = new GpiSelriFen[1] { m_selriFen } });

				m_selriFen = null; // will generate an error to try to use this outside host
			}

			base.Destroy();
		}

		protected override void Fire()
		{
			// Normal is the no-change value; it remains when the status is not boolean or no
			// branch below picks a state.
			Gpo.State gpoState = Gpo.State.Normal;

			if (CurrentStatus is BoolValueEventArgs)
			{
				bool inputActive = (CurrentStatus as BoolValueEventArgs).BoolValue;

				// Flash acts only on a true input; a false input falls through every branch and
				// leaves the output unchanged.
				if (m_action == GpiOutputAction.Flash && inputActive)
				{
					gpoState = m_inverted ? Gpo.State.InvertedFlash : Gpo.State.Flash;
				}
				else if (m_action == GpiOutputAction.OnOff)
				{
					// Example: not inverted with input true gives NormallyClosed; inverted with
					// input true gives NormallyOpen.
					gpoState = m_inverted ^ inputActive ? Gpo.State.NormallyClosed : Gpo.State.NormallyOpen;
				}
				else if (m_action == GpiOutputAction.Toggle)
				{
					// Only the active edge, where the input differs from the inverted flag,
					// toggles; the other edge leaves the state Normal and sends nothing.
					if (m_inverted != inputActive)
					{
						// Flips the last output: an active output goes to NormallyOpen, an
						// inactive one to NormallyClosed.
						gpoState = m_outputActive ? Gpo.State.NormallyOpen : Gpo.State.NormallyClosed;
					}
				}
				else if (m_action == GpiOutputAction.Toggle2 ||
					m_action == GpiOutputAction.Toggle3)
				{
					if (m_inverted != inputActive)
					{
						// On the active edge, Toggle2 not inverted and Toggle3 inverted close the
						// output; Toggle2 inverted and Toggle3 not inverted open it.
						gpoState = (m_action == GpiOutputAction.Toggle2 && !m_inverted) || (m_action == GpiOutputAction.Toggle3 && m_inverted) ?
							Gpo.State.NormallyClosed : Gpo.State.NormallyOpen;
					}
				}
			}

			if (gpoState != Gpo.State.Normal) // this occurs when we want the GPO to not change
			{
				TraceEvent(TraceEventType.Information, 0, "Generating GPO Output");
				// generate output, "1" is the common GPO mailbox ID, so since there's only 1 mailbox
				// we can use '1' as the ID
				m_selriFen.GenerateOutput(new GpoCollection(new List<Gpo> { new Gpo(1, gpoState) }));

				// Updated only when an output is actually sent, so a Fire that sends nothing keeps
				// the previous value for the next Toggle.
				m_outputActive = gpoState == Gpo.State.NormallyClosed || gpoState == Gpo.State.InvertedFlash;
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			// Only action and inversion are copied; no Build is triggered here.
			if (memento is GpiOutputEventDestinationHostMemento gpiOutputEventDestinationHostMemento)
			{
				m_action = gpiOutputEventDestinationHostMemento.Action;
				m_inverted = gpiOutputEventDestinationHostMemento.Inverted;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			// Base settings are applied before the action and inversion flag are copied.
			base.ConfigureFromEventArgs(args, owner);

			if (args is GpiEventDestinationSettingsValueEventArgs)
			{
				GpiEventDestinationSettingsValueEventArgs gpiOutputDestinationSettingsValueEventArgs = args as GpiEventDestinationSettingsValueEventArgs;

				m_action = gpiOutputDestinationSettingsValueEventArgs.Action;
				m_inverted = gpiOutputDestinationSettingsValueEventArgs.Inverted;
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new GpiOutputEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_action, m_inverted);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
				IsEnabled, CurrentStatusBool, m_action, m_inverted);
		}

		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// The else-if chain converts each stored action once, so Toggle becomes OnOff inverted
			// and is not then reconverted to Flash by the OnOff branch.
			if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
			{
				// convert action to actions aligned with Nvision GPO enumeration
				if (m_action == default(GpiOutputAction))
				{
					m_action = GpiOutputAction.OnOff;
					m_inverted = false;
				}
				else if (m_action == GpiOutputAction.Toggle)
				{
					m_action = GpiOutputAction.OnOff;
					m_inverted = true;
				}
				else if (m_action == GpiOutputAction.OnOff)
				{
					m_action = GpiOutputAction.Flash;
					m_inverted = false;
				}
				else if (m_action == GpiOutputAction.Flash)
				{
					m_action = GpiOutputAction.Flash;
					m_inverted = true;
				}
			}
		}

		/// <summary>
		/// The ProtoMember numbers identify fields in stored data, so changing them stops earlier
		/// saves from reading back correctly.
		/// </summary>
		[ProtoContract]
		public class GpiOutputEventDestinationHostMemento : EventDestinationHostMemento
		{
			[ProtoMember(1)]
			private readonly GpiOutputAction m_action;

			[ProtoMember(2)]
			private readonly bool m_inverted;

			/// <summary>
			/// Parameterless constructor lets protobuf-net create an instance before filling the
			/// tagged fields.
			/// </summary>
			public GpiOutputEventDestinationHostMemento() : base()
			{
			}

			public GpiOutputEventDestinationHostMemento(int eventRoutingId, int parentRoutingId,
				GpiOutputAction action, bool inverted) : base(eventRoutingId, parentRoutingId)
			{
				m_action = action;
				m_inverted = inverted;
			}

			public GpiOutputAction Action => m_action;

			public bool Inverted => m_inverted;
		}
	}
}
