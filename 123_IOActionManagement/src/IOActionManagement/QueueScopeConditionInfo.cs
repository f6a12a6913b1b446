/*
 * Routable input action host that listens to a MIDI signal source for one port and passes each
 * detected message to the base ProcessActivity. It accepts only MidiInputActionEventArgs and
 * exposes the source as ListPane. Disposing unhooks the handler and disposes the source.
 */
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.MidiIO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.IOActionManagement;
namespace IOActionManagement
{
	internal sealed class QueueScopeConditionInfo : InputActionHost
	{


		public QueueScopeConditionInfo(int portIndex, InputAction.FireHandler fireHandler) : base(fireHandler)
		{
			// The source gets portIndex + 1, so port index 0 becomes 1.
			MidiSignalDest = new MidiSignalDest(portIndex + 1);
			MidiSignalDest.DetectedMessage += OnMidiMessageDetected;
		}


		public override bool IsRoutable
		{
			get
			{
				return true;
			}
		}


		private MidiSignalDest MidiSignalDest
		{
			get
			{
				return midiSignalDest;
			}
			set
			{
				midiSignalDest = value;
			}
		}


		internal override ITriggerSignalDest ListPane
		{
			get
			{
				return MidiSignalDest;
			}
		}


		public override bool ProcessesSettings(InputActionEventArgs actionSettings)
		{
			return actionSettings is MidiInputActionEventArgs;
		}


		private void OnMidiMessageDetected(object sender, MidiInputEventArgs input)
		{
			ProcessActivity(input);
		}


		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!disposing)
				{
					return;
				}
				MidiSignalDest midiSignalDest = MidiSignalDest;
				if (midiSignalDest != null)
				{
					// The handler is unhooked before disposal and the property then nulled, so a
					// second Dispose skips this block; base.Dispose still runs in the finally even
					// if this throws.
					midiSignalDest.DetectedMessage -= OnMidiMessageDetected;
					midiSignalDest.Dispose();
					MidiSignalDest = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}


		private MidiSignalDest midiSignalDest;
	}
}
