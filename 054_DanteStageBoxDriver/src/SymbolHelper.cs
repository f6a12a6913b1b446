/*
 * Builds the device IO for non-compensated channels. Inputs come from ResourceInfo and outputs
 * from MethodEditor, each built in a batch with the inherited InputCount or OutputCount and the
 * shared importer. Disposal drops the importer before the base disposal runs.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
namespace PRIRORA.DanteStageBox.Driver
{
/// <summary>
/// Device IO builder for input and output channels.
/// </summary>
internal sealed class SymbolHelper : AudioDeviceIOBuilder<ResourceInfo, MethodEditor>
{
private ResourceImporter resourceImporter ;
public SymbolHelper( ResourceImporter importer)
{
resourceImporter = importer ;
}
protected override System.Collections.Generic.IEnumerable<ResourceInfo> BuildInputChannels(
Slot slot)
{
return ResourceInfo.BatchBuildFileAndTestStream(resourceImporter , slot , InputCount);
}
protected override System.Collections.Generic.IEnumerable<MethodEditor> BuildOutputChannels(
Slot slot)
{
return MethodEditor.BatchBuildFileAndTestStream(resourceImporter , slot , OutputCount);
}
protected override void Dispose(bool disposing)
{
try
{
if(disposing)
{
// The finally block makes base.Dispose run even if clearing the reference here fails.
resourceImporter = null ;
}
}
finally
{
base.Dispose(disposing);
}
}
}
}
