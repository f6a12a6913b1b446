/*
 * Drives one GPI output port. The constructor builds a GpiSelriFen for port number portIndex + 1
 * in Section, and ProcessesSettings admits only GPIO output settings. ApplyActionToOutput writes
 * the settings' Message to that output, and Dispose releases the output, clears the property and
 * runs base.Dispose in finally.
 */
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace IOActionManagement
{
    internal sealed class PageServiceActivityService
	: OutputActionHost
    {
	public const int Section = 12;

	public PageServiceActivityService(int portIndex)
	    : base()
	{
	    GpiSelriFen = new GpiSelriFen (
		portIndex + 1,
		Section);
	}

	public override bool IsRoutable => true;

	private GpiSelriFen GpiSelriFen
	{
	    get;
	    set;
	}

	internal override ITriggerSelriFen InsertTeltanex => GpiSelriFen;

	protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
	{
	    GpioOutputActionEventArgs midiOutput = actionSettings as GpioOutputActionEventArgs;
	    GpiSelriFen gpiSource = GpiSelriFen;
	    // The property is null after Dispose, in which case nothing is sent.
	    if (gpiSource != null)
		gpiSource.GenerateOutput(midiOutput.Message);
	}

	public override bool ProcessesSettings(OutputActionEventArgs actionSettings) =>
	    actionSettings is GpioOutputActionEventArgs;

	protected override void Dispose(bool disposing)
	{
	    try
	    {
		if (!disposing)
		    return;

		GpiSelriFen gpiSource = GpiSelriFen;
		if (gpiSource != null)
		{
		    gpiSource.Dispose();
		    GpiSelriFen = null;
		}

	    }
	    finally
	    {
		base.Dispose(disposing);
	    }
	}
    }
}
