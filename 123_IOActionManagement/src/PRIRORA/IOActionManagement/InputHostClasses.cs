/*
 * Three input action hosts, each passing its fire handler to InputActionHost. The GPI and MIDI
 * hosts each create one signal destination from the constructor ID and subscribe to its event.
 * They forward every event to ProcessActivity and expose the destination through ShowSymbol. On
 * Dispose(true) they unsubscribe, dispose and null the destination before the base dispose runs.
 * EditorListDirectoryManager owns no destination, so its ShowSymbol is null and IsRoutable is
 * false. Each host's ProcessesSettings accepts only its own event-args type.
 */
using System;

using PRIRORA.GpiIO;
using PRIRORA.MidiIO;

using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;

using PRIRORA.TalbeVik.InputActionLib;

namespace PRIRORA.IOActionManagement
{
	sealed class ProcessManagerDirectoryManager : InputActionHost
	{
		public const int SIGNAL_NUMBER = 12;
		GpiSignalDest gpiSignalDest;

		public ProcessManagerDirectoryManager( int ID, InputAction.FireHandler actionHandler )
			: base( actionHandler )
		{
			// The destination number is ID plus one, so ID 0 gives 1, and SIGNAL_NUMBER is passed
			// as the second argument.
			GpiSignalDest = new GpiSignalDest(ID + 1, SIGNAL_NUMBER);
			GpiSignalDest.DetectedActivity += new EventHandler<GpiInputEventArgs>( gpiSignalDest_DetectedActivity );
		}

		public override bool IsRoutable
		{
			get { return true; }
		}

		private GpiSignalDest GpiSignalDest
		{
			get { return gpiSignalDest; }
			set { gpiSignalDest = value; }
		}

		internal override ITriggerSignalDest ShowSymbol
		{
			get { return GpiSignalDest; }
		}

		public override bool ProcessesSettings( InputActionEventArgs actionSettings )
		{
			return actionSettings is GpioInputActionEventArgs;
		}

		void gpiSignalDest_DetectedActivity( object sender, GpiInputEventArgs e )
		{
			ProcessActivity(e);
		}
		
		protected override void Dispose(bool disposing)
		{
			try
			{
				// When disposing is false, the managed cleanup is skipped, but the finally block
				// still calls base.Dispose.
				if ( !disposing )
					return;

				// The property is copied to a local so the check and the calls act on one
				// reference. Nulling it afterwards turns a second Dispose into a no-op here.
				GpiSignalDest gpio = GpiSignalDest;
				if ( gpio != null )
				{
					// The event holds a delegate bound to this host, so unsubscribing first drops
					// that reference before the destination is disposed.
					gpio.DetectedActivity -= gpiSignalDest_DetectedActivity;
					gpio.Dispose();

					GpiSignalDest = null;
				}
			}
			finally { base.Dispose(disposing); }
		}
	}

	sealed class XmlFileStackDirectoryManager : InputActionHost
	{
		MidiSignalDest midiSignalDest;

		public XmlFileStackDirectoryManager( int ID, InputAction.FireHandler actionHandler )
			: base( actionHandler )
		{
			midiSignalDest = new MidiSignalDest(ID + 1);
			midiSignalDest.DetectedMessage += new EventHandler<MidiInputEventArgs>(midiSignalDest_DetectedMessage);
		}

		public override bool IsRoutable
		{
			get { return true; }
		}

		private MidiSignalDest MidiSignalDest
		{
			get { return midiSignalDest; }
			set { midiSignalDest = value; }
		}

		internal override ITriggerSignalDest ShowSymbol
		{
			get { return MidiSignalDest; }
		}

		public override bool ProcessesSettings(InputActionEventArgs actionSettings)
		{
			return actionSettings is MidiInputActionEventArgs;
		}

		void midiSignalDest_DetectedMessage( object sender, MidiInputEventArgs e )
		{
			ProcessActivity(e);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if( !disposing )
					return;

				MidiSignalDest mid = MidiSignalDest;
				if ( mid != null )
				{
					mid.DetectedMessage -= midiSignalDest_DetectedMessage;
					mid.Dispose();

					MidiSignalDest = null;
				}
			}
			finally { base.Dispose(disposing); }
		}
	}

	/// <summary>
	/// To be used when an InputAction does not need input IO other than external via Fire()
	/// </summary>
	class EditorListDirectoryManager : InputActionHost
	{
		public EditorListDirectoryManager( InputAction.FireHandler actionHandler )
			: base( actionHandler )
		{ }

		public override bool IsRoutable
		{
			get { return false; }
		}

		public override bool ProcessesSettings(InputActionEventArgs actionSettings)
		{
			return actionSettings is EventInputActionEventArgs;
		}

		internal override ITriggerSignalDest ShowSymbol
		{
			get { return null; }
		}
	}
}
