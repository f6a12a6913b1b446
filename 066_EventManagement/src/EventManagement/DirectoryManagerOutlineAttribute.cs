/*
 * Drives one hardware output from a boolean event status. Build registers a new GpiSelriFen with
 * LocalTriggerIORegistry under this event's routing id, and Destroy deregisters it and drops it.
 * Fire turns the status into a Gpo.State using the configured output action and inverted flag,
 * then sends it through that selrifen as a single Gpo numbered 1. Settings come from a memento or
 * from settings event args, and go back out through CreateMemento and CollateEventArgs. UpdateData
 * remaps settings saved by older versions, and triggerState keeps the last level sent for Pulse
 * mode.
 */
using PRIRORA.ConsoleIO;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.EventManagement;

namespace EventManagement
{
	/// <summary>
	/// Output that drives a hardware output contact through a selrifen registered for this
	/// event.
	/// </summary>
	internal class DirectoryManagerOutlineAttribute: EventDestinationHost
	{
		#region Constructors
		/// <summary>
		/// With the default of Fixed and not inverted, a true status turns the output On and a
		/// false status turns it Off.
		/// </summary>
		public DirectoryManagerOutlineAttribute(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
				: base(eventRoutingId, parentRoutingId, traceSource)
		{
			outputAction = GpiOutputAction.Fixed;
			inverted = false;
		}
		#endregion

		protected override string DebugTracableTypeName
		{
			get
			{
				return "GpiOutputEventDestinationHost";
			}
		}

		public override bool IsRoutable
		{
			get
			{
				return isRoutable;
			}
		}

		public override IRoutable GetRoutable()
		{
			return sender;
		}

		public override void Build()
		{
			// Destroy runs first, so a rebuild deregisters the previous selrifen before a new one
			// is registered under the same routing id.
			Destroy();

			base.Build();

			sender = new GpiSelriFen(m_parentRoutingId);

			// The selrifen is the only source of a range keyed by the external signal manager id
			// and this event's routing id, and Destroy builds a matching range to deregister it.
			LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.ExternalSignalManagerId, m_eventRoutingId)
			{
				Sources = new GpiSelriFen[] { sender }
			});
		}

		public override void Destroy()
		{
			// Before the first Build, or after an earlier Destroy, this block is skipped, but
			// base.Destroy still runs.
			if (sender != null)
			{
				LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.ExternalSignalManagerId, m_eventRoutingId)
				{
					Sources = new GpiSelriFen[] { sender }
				});

				sender = null;
			}

			base.Destroy();
		}

		protected override void Fire(EventArgs forceStatusArgs = null)
		{
			// None means nothing is sent. It stays None for a non-boolean status, for false under
			// Switch, and for a Pulse, Follow or Invert value equal to inverted.
			Gpo.State outputValues = Gpo.State.None;
			if (((forceStatusArgs ?? CurrentStatus) is BoolValueEventArgs boolValueArgs))
			{
				bool value = boolValueArgs.BoolValue;

				// Handle Switch output
				if (outputAction == GpiOutputAction.Switch && value)
				{
					outputValues = inverted ? Gpo.State.InvertedPulse : Gpo.State.Pulse;
				}

				// Handle Fixed output
				else if (outputAction == GpiOutputAction.Fixed)
				{
					// ! applies to inverted before ^. Not inverted with true gives true ^ true =
					// false, so On. Inverted with true gives false ^ true = true, so Off.
					outputValues = ! inverted ^ value ? Gpo.State.Off : Gpo.State.On;
				}

				// Handle Pulse output
				else if (outputAction == GpiOutputAction.Pulse)
				{
					// Don't do anything if we don't need a transition
					if (inverted != value)
					{
						// Pulse toggles against the last level sent, not the value: it sends Off
						// if triggerState is set (last On or InvertedPulse) and On otherwise.
						outputValues = triggerState ? Gpo.State.Off : Gpo.State.On;
					}
				}

				// Handle Follow and Invert output
				else if (outputAction == GpiOutputAction.Follow || outputAction == GpiOutputAction.Invert)
				{
					// Don't do anything if we don't need a transition
					if (inverted != value)
					{
						// Follow not inverted sends On at true and Invert inverted sends On at
						// false. Follow inverted sends Off at false, and Invert not inverted sends
						// Off at true.
						outputValues = ((outputAction == GpiOutputAction.Follow && ! inverted) || (outputAction == GpiOutputAction.Invert && inverted))
								? Gpo.State.On
								: Gpo.State.Off;
					}
				}

				if (outputValues != Gpo.State.None)
				{
					TraceEvent(TraceEventType.Information, 0, "Generating GPO Output");
					sender.GenerateOutput(new GpoCollection(new List<Gpo>
						{
							new Gpo(1, outputValues)
						}));

					// This is updated only after something is sent: On and InvertedPulse set it,
					// while Off and Pulse clear it.
					triggerState = outputValues == Gpo.State.On || outputValues == Gpo.State.InvertedPulse;
				}
			}
		}

		#region Configuration / Settings

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			// A memento of any other type leaves the action and inverted flag unchanged.
			if (memento is DialogTreeOutlineAttribute gpiOutputDestinationHostMemento)
			{
				outputAction = gpiOutputDestinationHostMemento.CleanDevice;
				inverted = gpiOutputDestinationHostMemento.CloneDrive;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);
			if (args is GpiEventDestinationSettingsValueEventArgs gpoDestinationSettingsArgs)
			{
				outputAction = gpoDestinationSettingsArgs.Action;
				inverted = gpoDestinationSettingsArgs.Inverted;
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new DialogTreeOutlineAttribute(m_eventRoutingId, m_parentRoutingId, outputAction, inverted);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, outputAction, inverted);
		}

		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// Remaps settings saved at version 1.1 or earlier in place. The else-if chain moves
			// each value one step only, so Fixed becomes Switch and not inverted Switch. A second
			// run would shift the values again.
			if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
			{
				if (outputAction == GpiOutputAction.None)
				{
					outputAction = GpiOutputAction.Fixed;
					inverted = false;
				}

				else if (outputAction == GpiOutputAction.Pulse)
				{
					outputAction = GpiOutputAction.Fixed;
					inverted = true;
				}

				else if (outputAction == GpiOutputAction.Fixed)
				{
					outputAction = GpiOutputAction.Switch;
					inverted = false;
				}

				else if (outputAction == GpiOutputAction.Switch)
				{
					// Set the Switch to "Inverted"
					outputAction = GpiOutputAction.Switch;
					inverted = true;
				}
			}
		}

		#endregion

		[ProtoBuf.ProtoContract]
		public class DialogTreeOutlineAttribute: EventDestinationHostMemento
		{
			#region Data
			/// <summary>
			/// These member numbers fix the serialized layout, and changing them would stop saved
			/// mementos from loading into these fields.
			/// </summary>
			[ProtoBuf.ProtoMember(1)]
			private readonly GpiOutputAction outputAction;

			[ProtoBuf.ProtoMember(2)]
			private readonly bool inverted;
			#endregion Data

			public DialogTreeOutlineAttribute()
			{
			}

			public DialogTreeOutlineAttribute(int eventRoutingId, int parentRoutingId, GpiOutputAction action, bool isInverted)
					: base (eventRoutingId, parentRoutingId)
			{
				outputAction = action;
				inverted = isInverted;
			}

			#region Accessors

			public GpiOutputAction CleanDevice
			{
				get
				{
					return outputAction;
				}
			}

			public bool CloneDrive
			{
				get
				{
					return inverted;
				}
			}

			#endregion Accessors
		}

		#region Variables
		private GpiSelriFen sender;

		private bool triggerState;

		private GpiOutputAction outputAction;

		private bool inverted;

		private readonly bool isRoutable = true;
		#endregion
	}
}
