/*
 * Turns incoming MIDI messages into a boolean event source status. Build creates a MIDI signal
 * destination on the parent routing id, subscribes to it and registers it under this event's
 * routing id, and Destroy deregisters it. A message matching the configured trigger sets the
 * status on. In pulse mode a one-shot timer clears the status after PulseDurationMs; otherwise a
 * matching release message clears it. Settings come from a memento or settings args and are
 * written back by CreateMemento and CollateEventArgs.
 */
using System;
using System.Threading;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;

namespace EventManagement
{
	class ServerCollectionOutlineAttribute : EventSourceHost
	{
		/// <summary>
		/// Protobuf snapshot holding the trigger message, the all-channels flag and the pulse flag
		/// as members 1 to 3.
		/// </summary>
		[ProtoContract]
		public class DialogFactoryOutlineAttribute : EventSourceHostMemento
		{
			[ProtoMember(1)]
			readonly MidiMessage message;
			[ProtoMember(2)]
			readonly bool respondToAllChannels;
			[ProtoMember(3)]
			readonly bool pulseFire;

			public DialogFactoryOutlineAttribute()
			{
			}

			public DialogFactoryOutlineAttribute(
				int eventRoutingId,
				int parentRoutingId,
				MidiMessage triggerMessage,
				bool allChannels,
				bool pulse,
				bool sourceStatusIsIgnored,
				bool sourceIsEventTally)
				: base(
					eventRoutingId,
					parentRoutingId,
					sourceStatusIsIgnored,
					sourceIsEventTally,
					false)
			{
				message = triggerMessage;
				respondToAllChannels = allChannels;
				pulseFire = pulse;
			}

			public MidiMessage DisconnectProject { get { return message; } }
			public bool ResolveDrive { get { return respondToAllChannels; } }
			public bool SaveXmlFile { get { return pulseFire; } }

		}

		private MidiSignalDest midiSignalDest;
		private MidiMessage triggerMessage;
		private bool respondToAllChannels;
		private bool pulseFire;
		/// <summary>
		/// One-shot timer that ends the current pulse; it is touched only under timerLock because
		/// its callback runs on a thread-pool thread.
		/// </summary>
		private Timer pulseTimer;
		private readonly bool isRoutable = true;
		private readonly object timerLock = new object();
		const uint PulseDurationMs = 500;

		public ServerCollectionOutlineAttribute(
			int eventRoutingId,
			int parentRoutingId,
			SeverityTraceSource traceSource)
			: base(eventRoutingId, parentRoutingId, traceSource)
		{
			respondToAllChannels = true;
			pulseFire = true;
		}

		protected override string DebugTracableTypeName { get { return "MidiInputEventSourceHost"; } }

		public override bool IsRoutable { get { return isRoutable; } }

		/// <summary>
		/// Null until Build has created the destination.
		/// </summary>
		public override IRoutable GetRoutable()
		{
			return midiSignalDest;
		}

		public override void Build()
		{
			// Tearing down first keeps repeated builds from leaving an old destination registered
			// and subscribed.
			Destroy();

			base.Build();

			midiSignalDest = new MidiSignalDest(m_parentRoutingId);
			midiSignalDest.DetectedMessage += OnDetectedMessage;

			LocalTriggerIORegistry.Instance.RegisterRange(
				new TriggerSlotIORange(SubHostID.EventManagerSource, m_eventRoutingId)
				{
					Dests = new MidiSignalDest[]
					{
						midiSignalDest
					}
				});
		}

		public override void Destroy()
		{
			if (midiSignalDest != null)
			{
				// Deregisters with a range built from the same sub-host, routing id and
				// destination as the one registered in Build.
				LocalTriggerIORegistry.Instance.DeregisterRange(
					new TriggerSlotIORange(SubHostID.EventManagerSource, m_eventRoutingId)
					{
						Dests = new MidiSignalDest[]
						{
							midiSignalDest
						}
					});
				midiSignalDest.DetectedMessage -= OnDetectedMessage;
			}
			StopPulseTimer();
			base.Destroy();
		}

		/// <summary>
		/// A null message or unset trigger never matches, and the channel must match unless all
		/// channels are accepted. A NoteOff trigger matches any NoteOff of the same note; any other
		/// trigger must equal the message, ignoring the channel when all channels are accepted.
		/// </summary>
		private bool IsTriggerMessage(MidiMessage received)
		{
			if (received == null || triggerMessage == null)
				return false;

			if (received.Channel != triggerMessage.Channel && !respondToAllChannels)
				return false;

			if (triggerMessage.CommandType == MidiMessage.Command.NoteOff)
			{
				if (received.CommandType != MidiMessage.Command.NoteOff)
					return false;
				if (received.GetNote() != triggerMessage.GetNote())
					return false;
				return true;
			}
			else
			{
				if (respondToAllChannels)
					return received.SameMessageAnyChannel(triggerMessage);
				return received.CompareTo(triggerMessage) == 0;
			}
		}

		/// <summary>
		/// System exclusive messages release before any channel test. Otherwise only a NoteOn
		/// trigger can be released, either by the all-sound-off or all-notes-off controls or by a
		/// NoteOff or zero-velocity NoteOn of its note: for a trigger on note 60, a velocity-0
		/// NoteOn of note 60 releases and one of note 61 does not.
		/// </summary>
		private bool IsReleaseMessage(MidiMessage received)
		{
			if (received == null || triggerMessage == null)
				return false;

			if (received.CommandType == MidiMessage.Command.ExclusiveMessage)
				return true;

			if (received.Channel != triggerMessage.Channel && !respondToAllChannels)
				return false;

			if (triggerMessage.CommandType != MidiMessage.Command.NoteOn)
				return false;

			if (
				received.CommandType != MidiMessage.Command.NoteOn
				&& received.CommandType != MidiMessage.Command.NoteOff
				)
			{
				if (
					received.IsControlChangeAllSoundOff()
					|| received.IsControlChangeAllNotesOff())
				{
					return true;
				}
				return false;
			}

			if (received.GetNote() != triggerMessage.GetNote())
				return false;

			if (triggerMessage.CommandType == MidiMessage.Command.NoteOn)
			{
				if (received.CommandType == MidiMessage.Command.NoteOff)
					return true;
				if (
					received.CommandType == MidiMessage.Command.NoteOn
					&& received.GetVelocity() == 0
					)
				{
					return true;
				}
			}

			return false;
		}

		private void OnDetectedMessage(object sender, MidiInputEventArgs e)
		{
			// The trigger test runs first, so a message matching both turns the status on. In
			// pulse mode releases are ignored and only the timer turns the status off; a repeated
			// trigger restarts the 500 ms window.
			if (IsTriggerMessage(e.Data as MidiMessage))
			{
				SetCurrentStatus(BoolValueEventArgs.True);
				if (pulseFire)
					StartPulseTimer();
			}
			else if (!pulseFire && IsReleaseMessage(e.Data as MidiMessage))
			{
				StopPulseTimer();
				SetCurrentStatus(BoolValueEventArgs.False);
			}
		}

		/// <summary>
		/// Called from the pulse timer to end a pulse.
		/// </summary>
		internal void PublishSelection()
		{
			SetCurrentStatus(BoolValueEventArgs.False);
		}

		public override void InvokeTest(bool on)
		{
			// The off path reads triggerMessage, so it needs a configured trigger; it sends a
			// NoteOff on the trigger's channel and note for a NoteOn trigger and a NoteOn for any
			// other.
			MidiInputEventArgs args;
			if (on)
			{
				args = new MidiInputEventArgs(triggerMessage);
			}
			else
			{
				args = new MidiInputEventArgs(
					MidiMessage.BuildCommonMessage(
						(triggerMessage.GetCommand() == (byte)MidiMessage.Command.NoteOn)
							? MidiMessage.Command.NoteOff
							: MidiMessage.Command.NoteOn,
						triggerMessage.Channel,
						triggerMessage.GetNote(),
						1,
						0, 0, 0));
			}
			OnDetectedMessage(midiSignalDest, args);
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			base.ConfigureFromMemento(memento, owner);
			DialogFactoryOutlineAttribute midiMemento = memento as DialogFactoryOutlineAttribute;
			if (midiMemento != null)
			{
				triggerMessage = midiMemento.DisconnectProject;
				respondToAllChannels = midiMemento.ResolveDrive;
				pulseFire = midiMemento.SaveXmlFile;
				CreationType = ModuleCreationType.Create;

				// A pending pulse timer is dropped whenever the settings change.
				StopPulseTimer();
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);
			MidiEventSourceSettingsValueEventArgs midiArgs = args as MidiEventSourceSettingsValueEventArgs;
			if (midiArgs != null)
			{
				triggerMessage = midiArgs.Message;
				respondToAllChannels = midiArgs.RespondToAllChannels;
				pulseFire = midiArgs.PulseFire;

				StopPulseTimer();
			}
		}

		public void AttachOutline(EventModuleSettingsValueEventArgs args, Event owner, ModuleCreationType creationType)
		{
			// A default creation type leaves the current one unchanged.
			if (creationType != default(ModuleCreationType))
				CreationType = creationType;

			ConfigureFromEventArgs(args, owner);
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new DialogFactoryOutlineAttribute(
				m_eventRoutingId,
				m_parentRoutingId,
				triggerMessage,
				respondToAllChannels,
				pulseFire,
				SourceStatusIsIgnored,
				SourceIsEventTally);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new MidiEventSourceSettingsValueEventArgs(
				m_eventRoutingId,
				m_parentRoutingId,
				IsEnabled,
				CurrentStatusBool,
				triggerMessage,
				respondToAllChannels,
				pulseFire,
				SourceStatusIsIgnored,
				SourceIsEventTally,
				CreationType
			);
		}

		private void StopPulseTimer()
		{
			lock (timerLock)
			{
				pulseTimer?.Dispose();
				pulseTimer = null;
			}
		}

		private void StartPulseTimer()
		{
			lock (timerLock)
			{
				// The period of -1 makes the timer fire once, and Change pushes an existing
				// timer's due time back to PulseDurationMs.
				if (pulseTimer == null)
					pulseTimer = new Timer(OnPulseTimerElapsed, null, PulseDurationMs, -1);
				else
					pulseTimer.Change(PulseDurationMs, -1);
			}
		}

		private void OnPulseTimerElapsed(object state)
		{
			// Exceptions are swallowed because one escaping a thread-pool timer callback would end
			// the process.
			try
			{
				PublishSelection();
			}
			catch (Exception)
			{
			}
		}
	}
}
