/*
 * Output action host that drives a MIDI output. The constructor creates a MidiSelriFen for ID plus
 * one, and DeployMenu exposes it. ApplyActionToOutput hands the whole MidiOutputActionEventArgs to
 * its GenerateOutput, and ProcessesSettings accepts only that type. Dispose(true) disposes and
 * clears the output before the base dispose, which runs in every case.
 */
using PRIRORA.MidiIO;

using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

using PRIRORA.TalbeVik.OutputActionLib;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// <see cref="PRIRORA.IOActionManagement.OutputActionHost"/> generating MIDI output.
    /// </summary>
	internal sealed class OutlineStreamDirectoryManager : PRIRORA.IOActionManagement.OutputActionHost
	{
        /// <summary>
        /// <see cref="PRIRORA.MidiIO.MidiSelriFen"/> inherent to <see cref="PRIRORA.IOActionManagement.OutlineStreamDirectoryManager"/> providing internal access.
        /// </summary>
		MidiSelriFen midiSelriFen;

		public OutlineStreamDirectoryManager( int ID )
		{
			MidiSelriFen = new MidiSelriFen(ID + 1);
		}

		public override bool IsRoutable
		{
			get { return true; }
		}

		private MidiSelriFen MidiSelriFen
		{
			get { return midiSelriFen; }
			set { midiSelriFen = value; }
		}

		internal override ITriggerSelriFen DeployMenu
		{
			get { return MidiSelriFen; }
		}

		protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
		{
			MidiOutputActionEventArgs settings = actionSettings as MidiOutputActionEventArgs;

			MidiSelriFen mid = MidiSelriFen;
			// The field is null after Dispose, and output requests then do nothing.
			if ( mid != null )
				mid.GenerateOutput(settings);
		}

		public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
		{
			return actionSettings is MidiOutputActionEventArgs;
		}
		
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Managed cleanup happens only on an explicit Dispose, but the finally block still
				// calls base.Dispose when disposing is false.
				if ( !disposing )
					return;

				MidiSelriFen mid = MidiSelriFen;
				if ( mid != null )
				{
					mid.Dispose();

					MidiSelriFen = null;
				}
			}
			finally { base.Dispose(disposing); }
		}
	}
}
