/*
 * Works like the GPI output host but for MIDI. ProcessesSettings admits only
 * MidiOutputActionEventArgs, and ApplyActionToOutput passes the whole settings object, not one
 * field, to GenerateOutput. Dispose releases the output and nulls the property, so
 * ApplyActionToOutput then sends nothing, and it calls base.Dispose in finally even when teardown
 * throws.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace IOActionManagement
{
    /// <summary>
    /// Output host that sends MIDI through a selrifen built with portIndex + 1.
    /// </summary>
    internal sealed class RegistryEventArgsActivityService
	: OutputActionHost
    {
	public RegistryEventArgsActivityService(int portIndex)
	    : base()
	{
	    MidiSelriFen = new MidiSelriFen (
		portIndex + 1);
	}

	public override bool IsRoutable => true;

	private MidiSelriFen MidiSelriFen
	{
	    get;
	    set;
	}

	internal override ITriggerSelriFen InsertTeltanex => MidiSelriFen;

	protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
	{
	    MidiOutputActionEventArgs midiOutput = actionSettings as MidiOutputActionEventArgs;
	    MidiSelriFen midiSource = MidiSelriFen;
	    if (midiSource != null)
		midiSource.GenerateOutput(midiOutput);
	}

	public override bool ProcessesSettings(OutputActionEventArgs actionSettings) =>
	    actionSettings is MidiOutputActionEventArgs;

	protected override void Dispose(bool disposing)
	{
	    try
	    {
		if (!disposing)
		    return;

		MidiSelriFen midiSource = MidiSelriFen;
		if (midiSource != null)
		{
		    midiSource.Dispose();
		    // Nulling the property also makes a repeated Dispose skip this block.
		    MidiSelriFen = null;
		}

	    }
	    finally
	    {
		base.Dispose(disposing);
	    }
	}
    }
}
