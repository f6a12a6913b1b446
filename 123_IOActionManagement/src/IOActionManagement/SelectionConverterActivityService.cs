/*
 * Connects one MIDI input port to the input action pipeline. The constructor opens a
 * MidiSignalDest for port number portIndex + 1 and forwards each DetectedMessage to
 * ProcessActivity. ProcessesSettings admits only MIDI input settings, and the source is exposed as
 * IncreaseWindow.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class SelectionConverterActivityService
	: InputActionHost
    {
	private MidiSignalDest midiSignalDest;

	public SelectionConverterActivityService(int portIndex, InputAction.FireHandler fireHandler)
	    : base(fireHandler)
	{
	    MidiSignalDest = new MidiSignalDest(
		portIndex + 1);
	    MidiSignalDest.DetectedMessage += OnDetectedMessage;
	}

	public override bool IsRoutable => true;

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

	internal override ITriggerSignalDest IncreaseWindow => MidiSignalDest;

	public override bool ProcessesSettings(InputActionEventArgs actionSettings) =>
	    actionSettings is MidiInputActionEventArgs;

	private void OnDetectedMessage(object sender, MidiInputEventArgs e)
	    => ProcessActivity(e);

	protected override void Dispose(bool disposing)
	{
	    try
	    {
		if (!disposing)
		    return;

		MidiSignalDest midiSource = MidiSignalDest;
		if (midiSource != null)
		{
		    // The handler is removed before the source is disposed, so no message reaches
		    // ProcessActivity afterwards. base.Dispose still runs in finally if this throws.
		    midiSource.DetectedMessage -= OnDetectedMessage;
		    midiSource.Dispose();
		    MidiSignalDest = null;
		}
	    }
	    finally
	    {
		base.Dispose(disposing);
	    }
	}
    }
}
