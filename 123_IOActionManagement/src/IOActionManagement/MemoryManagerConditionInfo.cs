/*
 * Routable output action host that sends MIDI output through a MidiSelriFen created for one port.
 * It accepts only MidiOutputActionEventArgs, exposes that object as AddMenu and disposes it along
 * with the host.
 */
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.IOActionManagement;
namespace IOActionManagement
{
	internal sealed class MemoryManagerConditionInfo : OutputActionHost
	{


		public MemoryManagerConditionInfo(int portIndex)
		{
			// Created with portIndex + 1, so port index 0 becomes 1.
			MidiSelriFen = new MidiSelriFen(portIndex + 1);
		}


		public override bool IsRoutable
		{
			get
			{
				return true;
			}
		}


		private MidiSelriFen MidiSelriFen
		{
			get
			{
				return midiSelriFen;
			}
			set
			{
				midiSelriFen = value;
			}
		}


		internal override ITriggerSelriFen AddMenu
		{
			get
			{
				return MidiSelriFen;
			}
		}


		protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
		{
			MidiOutputActionEventArgs midiOutputActionEventArgs = actionSettings as MidiOutputActionEventArgs;
			// Read into a local so a Dispose that nulls the property cannot slip between the null
			// check and the call.
			MidiSelriFen midiSelriFen = MidiSelriFen;
			if (midiSelriFen != null)
			{
				midiSelriFen.GenerateOutput(midiOutputActionEventArgs);
			}
		}


		public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
		{
			return actionSettings is MidiOutputActionEventArgs;
		}


		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!disposing)
				{
					return;
				}
				MidiSelriFen midiSelriFen = MidiSelriFen;
				if (midiSelriFen != null)
				{
					// Nulled after disposal so later output calls are skipped and a second Dispose
					// does nothing here; base.Dispose runs in the finally regardless.
					midiSelriFen.Dispose();
					MidiSelriFen = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}


		private MidiSelriFen midiSelriFen;
	}
}
