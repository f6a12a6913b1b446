using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;

using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace EventManagement
{
	/// <summary>
	/// This class represents a GPO event destination processor. 
	/// </summary>
	class GpoEventDestinationHost : EventDestinationHost
	{
		/// <summary>
		/// The source that this GpoEventDestinationHost trigger is applied to
		/// </summary>
		private GpiSelriFen gpoSource;
		/// <summary>
		/// Flag to remember whether the last GPO value output was low. This is necessary for toggle outputs. 
		/// </summary>
		private bool lastOutputLow = false;
		/// <summary>
		/// Output type that determines GPO output.
		/// </summary>
		private GpiOutputAction outputAction = GpiOutputAction.PassThrough;
		/// <summary>
		/// Additional output type modifier to determine GPO output.
		/// </summary>
		private bool inverted = false;
		/// <summary>
		/// Variable to determine if we are routable.
		/// </summary>
		private readonly bool routable = true;

		public GpoEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) :
			base(eventRoutingId, parentRoutingId, traceSource)
		{
			outputAction = GpiOutputAction.PassThrough;
			inverted = false;
		}

		/// <summary>
		/// Gets whether we are a routable object.
		/// </summary>
		public override bool IsRoutable
		{
			get
			{
				return routable;
			}
		}

		/// <summary>
		/// Retrieves the routable object associated with this object.
		/// </summary>
		public override IRoutable GetRoutable()
		{
			return gpoSource;
		}

		/// <summary>
		/// This generates a GPO and sets up the event to GPO translation for configured GpoEventDestinationHost
		/// </summary>
		public override void Build()
		{
			Destroy();
			base.Build();
			// A fresh GPO source with one output, registered under this event's routing id so the
			// trigger registry can route it.
			gpoSource = new GpiSelriFen(m_parentRoutingId, 1);
            // Build calls Destroy first, so a previous source is deregistered before a new one is
            // registered under the same range.
            LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
            var sourceRange = new TriggerSlotIORange(SubHostID.Router, m_eventRoutingId);
            sourceRange.Sources = new ITriggerSelriFen[] { gpoSource };
            registry.RegisterRange(sourceRange);
		}

		/// <summary>
		/// This removes the GPO triggers and prepares for deletion.
		/// </summary>
		public override void Destroy()
		{
			//If there was a previous GPO trigger, remove 
			if (gpoSource != null)
			{
                LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
                var sourceRange = new TriggerSlotIORange(SubHostID.Router, m_eventRoutingId);
                sourceRange.Sources = new ITriggerSelriFen[] { gpoSource };
                registry.DeregisterRange(sourceRange);
				// Cleared so a second Destroy does not deregister again and Fire is not run
				// against a deregistered source.
				gpoSource = null;
			}
			base.Destroy();
		}

		/// <summary>
		/// This should be called when the trigger value on the event is fired. The triggering event will be set,
		/// and the GPO set up at build time will be fired based on the event's value. 
		/// </summary>
		protected override void Fire()
		{
			// Unknown means no output is generated; only the branches below that assign a state
			// drive the GPO.
			Gpo.State gpoState = Gpo.State.Unknown; 
			if (CurrentStatus is BoolValueEventArgs)
			{
				bool isActive = (CurrentStatus as BoolValueEventArgs).BoolValue;

				//These events are pulse events that only operate on triggering packets
				if (outputAction == GpiOutputAction.Pulse && isActive)
				{
					// Pulse acts only when the event goes true; inverted selects a low pulse
					// instead of a high one.
					gpoState = inverted ? Gpo.State.Low2GPIPulse : Gpo.State.High2GPIPulse;
				}
				//pass through makes the output follow the input
				else if (outputAction == GpiOutputAction.PassThrough)
				{
					// !inverted ^ isActive is true when inverted equals isActive: not inverted and
					// active gives High, inverted and active gives Low.
					gpoState = !inverted ^ isActive ? Gpo.State.High : Gpo.State.Low;
				}
				else if (outputAction == GpiOutputAction.Toggle)
				{
					// Toggle flips the last output on the active edge; the active edge is true
					// when not inverted and false when inverted.
					if (inverted != isActive)
					{
						gpoState = lastOutputLow ? Gpo.State.High : Gpo.State.Low;
					}
				}
				//latch triggers output whenever value enters a specific state, based on inverted
				else if (outputAction == GpiOutputAction.Latch || outputAction == GpiOutputAction.LatchInvert)
				{
					if (inverted != isActive)
					{
						// Latch gives Low and LatchInvert gives High when not inverted; with
						// inverted the two swap.
						gpoState = ((!inverted && outputAction == GpiOutputAction.Latch) ||
							(inverted && outputAction == GpiOutputAction.LatchInvert) ? Gpo.State.Low : Gpo.State.High);
					}
				}
			}
			if (gpoState != Gpo.State.Unknown)
			{
				TraceEvent(TraceEventType.Information, 0, "Generating GPO Output");
				gpoSource.GenerateOutput(new GpoCollection(new List<Gpo>(){new Gpo(1, gpoState)}));
				// Recorded after each output so the next Toggle knows which level to flip to; a
				// low pulse counts as low.
				lastOutputLow = gpoState == Gpo.State.Low || gpoState == Gpo.State.Low2GPIPulse;
			}
		}

		/// <summary>
		/// Configures the object to a new Trigger Source.
		/// </summary>
		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			// Unlike other hosts this does not call Build, so the source is created only when
			// Build runs separately.
			GpoEventDestinationHost.GpoEventDestinationHostMemento mem = memento as GpoEventDestinationHost.GpoEventDestinationHostMemento;
			if (mem != null)
			{
				outputAction = mem.Action;
				inverted = mem.Inverted;
			}
		}

		/// <summary>
		/// Configures the object based on the given settings EventArgs.
		/// </summary>
		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			var settings = args as GpiEventDestinationSettingsValueEventArgs;
			if (settings != null)
			{
				outputAction = settings.Action;
				inverted = settings.Inverted;
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new GpoEventDestinationHost.GpoEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, outputAction, inverted);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, outputAction, inverted);
		}

		/// <summary>
		/// Used to update data from older memento/settings pairings to be compatible with newer inputs
		/// </summary>
		/// <param name="oldMajorVersion">The major version to update from</param>
		/// <param name="oldMinorVersion">The minor version to update from</param>
		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// For stored versions at most 1.1 the old action values map onto the current meaning:
			// default becomes PassThrough, Toggle becomes inverted PassThrough, PassThrough
			// becomes Pulse, Pulse becomes inverted Pulse.
			if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
			{
				//versions 1.1 and below
				if (outputAction == default(GpiOutputAction))
				{
					outputAction = GpiOutputAction.PassThrough;
					inverted = false;
				}
				else if (outputAction == GpiOutputAction.Toggle)
				{
					outputAction = GpiOutputAction.PassThrough;
					inverted = true;
				}
				else if (outputAction == GpiOutputAction.PassThrough)
				{
					outputAction = GpiOutputAction.Pulse;
					inverted = false;
				}
				else if (outputAction == GpiOutputAction.Pulse)
				{
					outputAction = GpiOutputAction.Pulse;
					inverted = true;
				}
			}
		}

		[ProtoBuf.ProtoContract]
		public class GpoEventDestinationHostMemento : EventDestinationHostMemento
		{
			/// <summary>
			/// Proto member numbers define the stored format and must stay fixed for saved data to
			/// load.
			/// </summary>
			[ProtoBuf.ProtoMember(1)]
			private readonly GpiOutputAction action;
			[ProtoBuf.ProtoMember(2)]
			private readonly bool inverted;

			//Empty Constructor used by ProtoBuf
			public GpoEventDestinationHostMemento() { }

			public GpoEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, GpiOutputAction outputAction, bool isInverted)
				: base(eventRoutingId, parentRoutingId)
			{
				action = outputAction;
				inverted = isInverted;
			}

			public GpiOutputAction Action
			{
				get
				{
					return action;
				}
			}

			public bool Inverted
			{
				get
				{
					return inverted;
				}
			}
		}
	}

}
