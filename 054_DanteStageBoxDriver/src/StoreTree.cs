/*
 * Builds the device IO for compensated inputs. Input requests produce DiskTable channels that
 * carry the stored channel ranges, and output requests produce an empty array. None and any value
 * outside the enum throw.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante .IODevice.Construction ;
using System.Linq;
namespace PRIRORA.DanteStageBox.Driver
{
/// <summary>
/// Device IO Bulider for analogue inputs.
/// </summary>
sealed internal class StoreTree: AudioDeviceIOBuilder
{

public StoreTree( ResourceImporter importer ,
				DanteChannelRanges       ranges )
{
resourceImporter = importer ;
channelRanges = ranges ;
}
private ResourceImporter resourceImporter ;
private readonly DanteChannelRanges channelRanges;
public override global::IODevice.PaneContextRegistryTree
	[ ] BuildDeviceIO( IoFamilyProfile ioFamilyProfile)
{
var slot = ioFamilyProfile.Slot;
switch (ioFamilyProfile.IoStyle)
{
case IoStyle.None :
// A profile with IoStyle.None is treated as an invalid argument rather than as having no channels.
throw new ArgumentException();
case IoStyle.Input :
var editor = DiskTable.BatchBuildFileAndTestStream (resourceImporter , slot , InputCount , channelRanges);
// ToArray with an explicit type argument upcasts the DiskTable channels into an array of the base
// IO type.
return editor.ToArray<global::IODevice.PaneContextRegistryTree>();
case IoStyle.Output :
return new global::IODevice.PaneContextRegistryTree[0] ;
default:
throw new ArgumentOutOfRangeException();
}
}
protected override void
	Dispose( bool disposing)
{
try
{
if( disposing )
{
// Dropping the importer reference means BuildDeviceIO is expected to run only before disposal.
resourceImporter = null ;
}
}
finally
{
base.Dispose( disposing );
}
}
}
}
