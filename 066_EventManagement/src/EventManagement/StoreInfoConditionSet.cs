/*
 * Turns incoming MIDI messages into an on/off event state. Build registers a MIDI destination with
 * the local trigger registry and sends its detected messages to MidiMessageReceived, which
 * compares each one with the configured trigger message. A match switches the state on. In pulse
 * mode a one-shot timer then switches it off after colorCache milliseconds; otherwise a matching
 * release message (note off, zero-velocity note on, all-notes-off, all-sound-off or system reset)
 * switches it off. Settings are read from and written to a memento or settings event args, and
 * reconfiguring cancels any pending pulse. The timer field is shared with the thread-pool timer
 * callback and guarded by logCollection.
 */
using System;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;


namespace EventManagement
{
	internal class StoreInfoConditionSet : EventSourceHost
	{
		/// <summary>
		/// Always true, so the host is always reported as routable; GetRoutable returns the MIDI
		/// destination, which is null before Build.
		/// </summary>
		private readonly bool propKind = true;
		/// <summary>
		/// Lock object for nodeInitialized, which both message handling and the timer callback on a
		/// thread-pool thread touch.
		/// </summary>
		private readonly object logCollection = new Object();

		private MidiSignalDest propStoreDisposed;
		/// <summary>
		/// Configured trigger message; while it is null, no incoming message matches and a test off
		/// does nothing.
		/// </summary>
		private MidiMessage idPosition;

		/// <summary>
		/// When true, the channel of incoming messages is ignored.
		/// </summary>
		private bool sessionInitialized = true;
		/// <summary>
		/// When true, a match produces a timed pulse and release messages are ignored.
		/// </summary>
		private bool containerHeader = true;

		private System.Threading.Timer nodeInitialized;
		/// <summary>
		/// Pulse length in milliseconds, shared by all instances.
		/// </summary>
		private static uint colorCache = 500u;

		// Construction
		public StoreInfoConditionSet(int hostID, int parentRoutingId, SeverityTraceSource logger) : base(hostID, parentRoutingId, logger)
		{
		}

		// Properties
		public override bool IsRoutable
		{
			get { return propKind; }
		}

		// Methods
		public override IRoutable GetRoutable()
		{
			return propStoreDisposed;
		}

		public override void Build()
		{
			// Destroy runs first so a repeated Build does not leave an extra registration or a
			// second handler subscription.
			Destroy();
			base.Build();

			propStoreDisposed = new MidiSignalDest(m_parentRoutingId);
			propStoreDisposed.DetectedMessage += MidiMessageReceived;

			LocalTriggerIORegistry.Instance.RegisterRange(
			  new TriggerSlotIORange(SubHostID.None, m_eventRoutingId)
			  {
				  Dests = new ITriggerSignalDest[] { propStoreDisposed }
			  });

		}

		public override void Destroy()
		{
			if (propStoreDisposed != null)
			{
				LocalTriggerIORegistry.Instance.DeregisterRange(
				  new TriggerSlotIORange(SubHostID.None, m_eventRoutingId)
				  {
					  Dests = new ITriggerSignalDest[] { propStoreDisposed }
				  });

				propStoreDisposed.DetectedMessage -= MidiMessageReceived;
			}

			DetachAspect();
			base.Destroy();
		}

		/// <summary>
		/// Decides whether a message is the trigger. A configured note off matches any note off of
		/// the same note. Any other configuration needs an exact CompareTo match, or a
		/// SameMessageAnyChannel match when all channels are accepted.
		/// </summary>
		private bool UncheckEmulator(MidiMessage midiMsg)
		{
			if (null == midiMsg || null == idPosition)
			{
				return false;
			}

			if ((midiMsg.Channel != idPosition.Channel) && !sessionInitialized)
			{
				return false;
			}

			if (MidiMessage.Command.NoteOff == idPosition.CommandType)
			{
				if (MidiMessage.Command.NoteOff != midiMsg.CommandType)
				{
					return false;
				}

				if (midiMsg.GetNote() != idPosition.GetNote())
				{
					return false;
				}

				return true;
			}
			else if (sessionInitialized)
			{
				return midiMsg.SameMessageAnyChannel(idPosition);
			}
			else
			{
				return 0 == midiMsg.CompareTo(idPosition);
			}
		}

		/// <summary>
		/// Decides whether a message releases the trigger, which only a note-on trigger can be.
		/// System reset releases it before any channel check. On an accepted channel, an
		/// all-sound-off or all-notes-off controller releases it, as does a note off or a
		/// zero-velocity note on for the same note.
		/// </summary>
		private bool AllocateRegistry(MidiMessage midiMsg)
		{
			if (null == midiMsg || null == idPosition)
			{
				return false;
			}

			if (midiMsg.CommandType == MidiMessage.Command.SystemReset)
			{
				return true;
			}

			if ((midiMsg.Channel != idPosition.Channel) && !sessionInitialized)
			{
				return false;
			}

			if (MidiMessage.Command.NoteOn != idPosition.CommandType)
			{
				return false;
			}

			if ((midiMsg.CommandType != MidiMessage.Command.NoteOn) &&
			  (midiMsg.CommandType != MidiMessage.Command.NoteOff))
			{
				if (midiMsg.IsControlChangeAllSoundOff() || midiMsg.IsControlChangeAllNotesOff())
				{
					return true;
				}
				return false;
			}
			if (midiMsg.GetNote() != idPosition.GetNote())
			{
				return false;
			}

			if (MidiMessage.Command.NoteOn == idPosition.CommandType)
			{
				if (MidiMessage.Command.NoteOff == midiMsg.CommandType)
				{
					return true;
				}
				// A note on with velocity 0 counts as a note off, as the MIDI standard allows.
				if ((MidiMessage.Command.NoteOn == midiMsg.CommandType) && (0 == midiMsg.GetVelocity()))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The trigger match is checked first, so a message that satisfies both tests counts as a
		/// press. Release handling runs only outside pulse mode.
		/// </summary>
		private void MidiMessageReceived(object sender, MidiInputEventArgs e)
		{
			if (UncheckEmulator(e.Data as MidiMessage))
			{
				CurrentStatus = BoolValueEventArgs.True;

				if (containerHeader)
				{
					// Each further match restarts the timer, so a burst of matches keeps the state
					// on until colorCache ms after the last match.
					SelectEditor();
				}
			}
			else if (!containerHeader)
			{
				if (AllocateRegistry(e.Data as MidiMessage))
				{
					DetachAspect();
					CurrentStatus = BoolValueEventArgs.False;
				}
			}
		}

		internal void CloseEditor()
		{
			CurrentStatus = BoolValueEventArgs.False;
		}

		// IEventModuleHost overrides
		public override void InvokeTest(bool on)
		{
			MidiInputEventArgs evtArgs;
			// Test on replays the trigger message itself. Test off builds the opposite note
			// command on the same channel and note, so a note-on trigger gets a note off that
			// AllocateRegistry accepts as a release.
			if (on)
			{
				evtArgs = new MidiInputEventArgs(idPosition);
			}
			else
			{
				if (null == idPosition)
				{
					return;
				}
				evtArgs = new MidiInputEventArgs(
				  MidiMessage
					.BuildCommonMessage(MidiMessage.Command.NoteOn == idPosition.GetCommand()
					? MidiMessage.Command.NoteOff : MidiMessage.Command.NoteOn,
					  idPosition.Channel, idPosition.GetNote(), 1, 0));
			}

			// Runs through the normal handler so tests follow the same pulse and release rules.
			MidiMessageReceived(propStoreDisposed, evtArgs);
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
		{
			OutlineAttributeConditionSet event_source_memento;

			if ((event_source_memento = memento as OutlineAttributeConditionSet) != null)
			{
				idPosition = event_source_memento.ResolveFile;
				sessionInitialized = event_source_memento.CopyResource;
				containerHeader = event_source_memento.GenerateOptions;
				CreationType = ModuleCreationType.AssistedLearning;
				// Any running pulse belongs to the old settings and is cancelled; the source is
				// switched off in its place.
				bool pulsePending = null != nodeInitialized;
				DetachAspect();
				if (pulsePending)
				{
					CloseEditor();
				}
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
		{
			MidiEventSourceSettingsValueEventArgs midiarg;

			if ((midiarg = args as MidiEventSourceSettingsValueEventArgs) != null)
			{
				idPosition = midiarg.Message;
				sessionInitialized = midiarg.RespondToAllChannels;
				containerHeader = midiarg.PulseFire;
				// Read before DetachAspect clears the field. Only DetachAspect clears it, so this
				// is also true after a pulse has already fired.
				bool pulsePending = null != nodeInitialized;
				DetachAspect();
				if (pulsePending)
				{
					CloseEditor();
				}
			}
		}

		public void ChangeTemplate(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner, ModuleCreationType mode)
		{
			// None keeps the current creation type.
			if (mode != ModuleCreationType.None)
			{
				CreationType = mode;
			}

			ConfigureFromEventArgs(args, owner);
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new OutlineAttributeConditionSet(m_eventRoutingId, m_parentRoutingId, idPosition,
			  sessionInitialized, containerHeader);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new MidiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, idPosition,
			  sessionInitialized, containerHeader, CreationType);
		}

		private void DetachAspect()
		{
			// Disposing under the lock prevents a race with SelectEditor. A callback that has
			// already started can still run CloseEditor afterwards.
			lock (logCollection)
			{
				if (null != nodeInitialized)
				{
					nodeInitialized.Dispose();
					nodeInitialized = null;
				}
			}
		}

		private void SelectEditor()
		{
			lock (logCollection)
			{
				if (null == nodeInitialized)
				{
					// One-shot timer: it is due after colorCache ms with an infinite period, so it
					// fires once per start or restart.
					nodeInitialized = new System.Threading.Timer(SearchTextFile, null, colorCache, System.Threading.Timeout.Infinite);
				}
				else
				{
					// Reuses the existing timer and pushes its due time back.
					nodeInitialized.Change(colorCache, System.Threading.Timeout.Infinite);
				}
			}
		}

		/// <summary>
		/// Timer callback on a thread-pool thread; it ends the pulse.
		/// </summary>
		private void SearchTextFile(Object stateInfo)
		{
			CloseEditor();
		}

		/// <summary>
		/// Serialized settings: trigger message, all-channels flag and pulse flag as protobuf
		/// members 1 to 3.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public class OutlineAttributeConditionSet : EventSourceHostMemento
		{
			[ProtoBuf.ProtoMember(1)]
			private readonly MidiMessage containerHeader;

			[ProtoBuf.ProtoMember(2)]
			private readonly bool addressMap;

			[ProtoBuf.ProtoMember(3)]
			private readonly bool activeColor;

			public OutlineAttributeConditionSet() { } // For ProtoBuf.Serialiser

			public OutlineAttributeConditionSet(int eventId, int parentRoutingId,
			  MidiMessage message, bool respondToAll, bool pulseFire) :
			  base(eventId, parentRoutingId)
			{
				containerHeader = message;
				addressMap = respondToAll;
				activeColor = pulseFire;
			}

			public MidiMessage ResolveFile
			{
				get { return containerHeader; }
			}

			public bool CopyResource
			{
				get { return addressMap; }
			}

			public bool GenerateOptions
			{
				get { return activeColor; }
			}
		}
	}
}
