/*
 * Abstract base for a DAW control protocol. It holds the control interface it serves, the MIDI
 * handler that outgoing messages go through, and an optional action handler. Subclasses override
 * the receive callbacks to decode incoming MIDI, and override SendMessage to encode outgoing
 * commands, which they pass to SendMidiMsgsToPort. Decoded actions reach the installed action
 * handler through InvokeActionHandler. Both the MIDI handler and the action handler may be absent,
 * and each path then does nothing.
 */
using PRIRORA.IpMidi.Midi;

using MidiMsg=PRIRORA.IpMidi.Midi.MidiMessage;

namespace PRIRORA.IpMidi.Daw {
	public abstract class DawProtocolHandler: IMidiInterface {
		private IDawControlInterface controller;
		public IDawControlInterface Controller { get { return controller; } set { controller=value; } }

		private MidiHandler midiHandler;
		public MidiHandler MidiHandler {
			set {
				midiHandler=value;
			}
			get {
				return midiHandler;
			}
		}

		public const int NumPortChannels=8;

		protected DawProtocolHandler() {}

		/// <summary>
		/// The property is read once into a local, so the null check and the call use the same
		/// handler even if MidiHandler is reassigned between them. With no handler set, the
		/// sequence is silently dropped.
		/// </summary>
		protected void SendMidiMsgsToPort( MidiSequence m ) {
			var g=MidiHandler;
			if( g!=null )
				g.TxMidiMsgs( m );
		}

		// send a Daw control command
		public virtual void SendMessage( int channel, DawControlMessage msg, DawControlValue value ) { }

		// client callbacks for incoming MIDI messages
		#region Midi Receive methods

		// Channel messages
		public virtual void ReceiveNoteOn( int channel, int note, int velocity ) { }
		public virtual void ReceiveNoteOff( int channel, int note, int velocity ) { }
		public virtual void ReceiveAfterTouch( int channel, int note, int pressure ) { }
		public virtual void ReceiveController( int channel, int controller, int value ) { }
		public virtual void ReceiveChannelPressure( int channel, int value ) { }
		public virtual void ReceivePitchWheel( int channel, int controller, int value ) { }

		// Systems messages
		public virtual void ReceiveQuarterFrame( byte[] data ) { }
		public virtual void ReceiveRetransmit( byte[] data ) { }
		public virtual void ReceiveRealtimeSystemExclusive( byte[] data ) { }

		public virtual void ReceivePriroraSystemExclusive( byte[] data ) { }

		public virtual void ReceiveDawSystemExclusive( byte[] data ) { }
		#endregion

		/// <summary>
		/// Does nothing until InstallDawActionHandler has supplied a handler, so protocol code can
		/// call this before any consumer is attached.
		/// </summary>
		public void InvokeActionHandler( DawControlMessage msg, int chan, DawControlValue value ) {
			if( this.DawActionHandler!=null )
				DawActionHandler.ExecuteAction( msg, chan, value );
		}

		private IDawActionHandler DawActionHandler { get; set; }

		/// <summary>
		/// Replaces any earlier handler, since only one is kept. Passing null turns action dispatch
		/// off again.
		/// </summary>
		public void InstallDawActionHandler( IDawActionHandler handler ) {
			DawActionHandler=handler;
		}
	}
}
