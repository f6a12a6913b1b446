/*
 * Connects one GPI input port to the input action pipeline. The constructor opens a GpiSignalDest
 * for port number portIndex + 1 in Section and forwards each DetectedActivity event to
 * ProcessActivity. ProcessesSettings admits only GPIO input settings, and Dispose tears the source
 * down and then runs base.Dispose in finally.
 */
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class AddinDictionaryActivityService
	: InputActionHost
    {
	public const int Section = 12;

	public AddinDictionaryActivityService(int portIndex, InputAction.FireHandler fireHandler)
	    : base(fireHandler)
	{
	    GpiSignalDest = new GpiSignalDest (
		portIndex + 1,
		Section);
	    GpiSignalDest.DetectedActivity += OnDetectedActivity;
	}

	public override bool IsRoutable => true;

	private GpiSignalDest GpiSignalDest
	{
	    get;
	    set;
	}

	internal override ITriggerSignalDest IncreaseWindow => GpiSignalDest;

	public override bool ProcessesSettings(InputActionEventArgs actionSettings) =>
	    actionSettings is GpioInputActionEventArgs;

	private void OnDetectedActivity(object sender, GpiInputEventArgs e)
	    => ProcessActivity(e);

	protected override void Dispose(bool disposing)
	{
	    try
	    {
		if (!disposing)
		    return;

		GpiSignalDest gpiSource = GpiSignalDest;
		if (gpiSource != null)
		{
		    // Unhooking before disposal keeps events from reaching ProcessActivity after teardown.
		    // Clearing the property makes a second Dispose call skip this block.
		    gpiSource.DetectedActivity -= OnDetectedActivity;
		    gpiSource.Dispose();
		    GpiSignalDest = null;
		}

	    }
	    finally
	    {
		base.Dispose(disposing);
	    }
	}
    }
}
