/*
 * Turns incoming MIDI messages into a true/false event status by matching each one against a
 * stored filter message. Build creates a MidiSignalDest on the parent routing id, hooks its
 * DetectedMessage event and registers it in the local trigger registry under the event routing id.
 * Destroy undoes the registration and the hook. Each detected message is matched either on any
 * channel or exactly, and the result becomes CurrentStatus. The filter and the any-channel flag
 * come from a memento or settings args, and are written back out the same way.
 */
using System;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.EventManagement;

namespace EventManagement
{
	/// <summary>
	/// Event source host for firing actions on Midi Message events.
	/// </summary>
	internal class PaneQueueActivityService : PRIRORA.EventManagement.EventSourceHost
    {
        private MidiSignalDest userDataPosition;
        private MidiMessage childFilter;
        /// <summary>
        /// When true and a filter is set, matching ignores the MIDI channel. The constructor starts
        /// it as true.
        /// </summary>
        private bool timerToken;
        /// <summary>
        /// Never changes, so IsRoutable always reports true.
        /// </summary>
        private readonly bool dataCollection = true;

		public PaneQueueActivityService(int categoryHeader, int containerInstance)
		: base(categoryHeader, containerInstance)
		{
			timerToken = true;
		}


		// Class to wrap the MidiIO signal and pass it into the routing engine.

		public override bool IsRoutable
		{ get { return dataCollection; } }
		/// <summary>
		/// Null until the first Build has run.
		/// </summary>
		public override IRoutable GetRoutable()
		{
			return userDataPosition;
		}


		public override void Build()
		{
			// Running Destroy first means a repeated Build deregisters and unhooks the previous
			// dest before a new one replaces it.
			Destroy();

			base.Build();

			userDataPosition = new MidiSignalDest(m_parentRoutingId);
			userDataPosition.DetectedMessage += ReplaceBitmap;

			var range = LocalTriggerIORegistry.Instance;
			// The range is keyed by the System_1 sub-host and this event's routing id, and has
			// this dest as its only destination.
			var range0 = new TriggerSlotIORange(SubHostID.System_1, m_eventRoutingId);
			range0.Dests = new[]{userDataPosition};
			range.RegisterRange(range0);
		}

		public override void Destroy()
		{
			if (userDataPosition!=null)
			{
				var range = LocalTriggerIORegistry.Instance;
				// Deregistration builds a matching range with the same sub-host, routing id and
				// dest.
				var range0 = new TriggerSlotIORange(SubHostID.System_1, m_eventRoutingId);
				range0.Dests = new[]{userDataPosition};
				range.DeregisterRange(range0);

				userDataPosition.DetectedMessage -= ReplaceBitmap;
			}

			base.Destroy();
		}


		/// <summary>
		/// A null message never matches. With any-channel on and a filter present,
		/// SameMessageAnyChannel decides. Otherwise the message must compare equal to the filter,
		/// which is also the path taken when the filter is null.
		/// </summary>
		private bool EditDirectory(MidiMessage categoryHeader)
		{
			if (categoryHeader != null)
			{
				if (timerToken && childFilter != null)
					return categoryHeader.SameMessageAnyChannel(childFilter);
				return categoryHeader.CompareTo(childFilter) == 0;
			}
			return false;
		}

		private void ReplaceBitmap(object categoryHeader, MidiInputEventArgs containerInstance)
		{
		    // Data that is not a MidiMessage becomes null through the cast, so it yields False.
		    CurrentStatus = EditDirectory(containerInstance.Data as MidiMessage) ? BoolValueEventArgs.True : BoolValueEventArgs.False;
		}


		//
		// Test
		//
		public override void InvokeTest(bool on)
		{
			// An on test sends the filter message itself, so it reports a match; an off test, or a
			// null filter, reports false.
			var m = new MidiInputEventArgs(on ? childFilter : null);
			ReplaceBitmap(userDataPosition, m);
		}


		//
		// Memento interface.
		//

		/// <summary>
		/// Class to encapsulate the state of the object.
		/// This is used to allow the state to be saved/load in a single object.
		/// </summary>
		[ProtoContract]
		public class BookmarkHelperActivityService : EventSourceHostMemento
		{
			/// <summary>
			/// The protobuf field numbers 1 and 2 identify saved data and must stay stable to read
			/// stored states.
			/// </summary>
			[ProtoMember(1)]
			private readonly MidiMessage containerID;

			[ProtoMember(2)]
			private readonly bool timerToken;

			// Default constructor for serialization.
			public BookmarkHelperActivityService()
			{
			}

			public BookmarkHelperActivityService(int eventRoutingId, int parentRoutingId, MidiMessage filter, bool anyChannel)
			: base(eventRoutingId, parentRoutingId)
			{
				this.containerID = filter;
				this.timerToken = anyChannel;
			}

			public MidiMessage LoadTemplate { get { return containerID; } }
			public bool EditFile { get { return timerToken; } }
		}


		/// <summary>
		/// Mementos of any other type are ignored. No rebuild happens because EditDirectory reads
		/// the filter fields on every message.
		/// </summary>
		public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
		{
			var m = memento as BookmarkHelperActivityService;
			if (m != null)
			{
				this.childFilter = m.LoadTemplate;
				this.timerToken = m.EditFile;
			}
		}


		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
		{
			var a = args as MidiEventSourceSettingsValueEventArgs;
			if (a != null)
			{
				this.childFilter = a.Message;
				this.timerToken = a.RespondToAllChannels;
			}
		}


		public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			// Saves the current routing ids, filter and any-channel flag, which
			// ConfigureFromMemento reads back.
			return new BookmarkHelperActivityService(m_eventRoutingId, m_parentRoutingId, this.childFilter, this.timerToken);
		}


		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new MidiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, this.childFilter, this.timerToken);
		}
	}
}
