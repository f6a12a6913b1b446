/*
 * Serves as the abstract compensated stagebox driver. It adds ".Comp" to the device id and builds
 * its audio IO with StoreTree. It also prepares every parameter once the base driver is
 * constructed.
 */
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
namespace PRIRORA.DanteStageBox.Driver
{
/// <summary>
/// IO implementation for the Stagebox.
/// </summary>
internal abstract class ReferenceList : FileTable
{
protected ReferenceList( DeviceDriverConstructionArgs args,
			DanteChannelRanges ranges)
:
base (args,  ranges)
{
PrepareParameters ();
}
public override string DeviceId
{
get
{
// For example, a base id of "X" becomes "X.Comp".
return base .DeviceId + ".Comp" ;
}
}
protected override
	AudioDeviceIOBuilder GetAudioDeviceIOBuilder ()
{
// StoreTree uses these ranges to offset the input channel numbers.
return new StoreTree(Resources , DanteChannelRanges) ;
}
private void PrepareParameters()
{
foreach(var parameter in ParametersById)
{
parameter.Value. CloseEditorAndTestStream ((object)this , true);
}
}
}
}
