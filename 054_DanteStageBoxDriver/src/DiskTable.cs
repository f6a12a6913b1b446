/*
 * Implements a compensated analogue input channel. Channels are created in batches numbered from
 * 1, and each one receives the TX channel starting offset. The offset is added to the inherited
 * channel number that the channel reports. Construction prepares every parameter in EnableConfig
 * and then writes the initial channel name into the Name parameter.
 */
using PRIRORA.TempestDante.IODevice ;
using PRIRORA.TempestDante.IODevice.Control ;
using System ;
using System.Linq ;
using PRIRORA.DanteStageBox ;
using PRIRORA.TempestDante ;
using PRIRORA.SolraLor ;
using PRIRORA.SolraLor.Domains ;
using PRIRORA.NetworkTypes.RoutingAssignerArgs ;
using PRIRORA.Severity ;
using PRIRORA.TempestDante.IODevice.Construction ;
namespace PRIRORA.DanteStageBox.Driver
{
/// <summary>
/// Device IO implementation for analogue compensated input channels.
/// </summary>
sealed internal class DiskTable : StoreProvider<CompensatedAudioInputChannelParameterId>
{
static readonly SeverityTraceSource trace =
new SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver", true);
/// <summary>
/// The constructor is private, so instances come only from BatchBuildFileAndTestStream.
/// </summary>
private DiskTable( Slot slot , int channelNumber , global::IODevice.ServerScopeRegistryTree parameterRangeBuilder ) : base(slot , channelNumber , parameterRangeBuilder) 
{
PrepareParameters ();
// The name is written after the parameter loop has run on every parameter.
// CompensatedChannelsOffset is still 0 at this point because the object initializer sets it only
// after the constructor returns.
RefreshName ();
}
private uint compensatedChannelsOffset;
public uint CompensatedChannelsOffset
{
 get
{
return compensatedChannelsOffset;
}

 set
{
compensatedChannelsOffset = value ;
}
}
/// <summary>
/// Builds one channel for each number from 1 to channelCount, so a count of 0 gives an empty array.
/// </summary>
public static DiskTable[ ] BatchBuildFileAndTestStream( ResourceImporter importer ,
																  Slot             slot , ushort channelCount ,
																  DanteChannelRanges                            channelRanges
																)
{
// The starting offset is read once and shared by every channel in the batch.
var offset = channelRanges .TxChannels.StartingOffset;
return(
	from i in Enumerable .Range( 1 , channelCount) 
	select new DiskTable( slot , i , importer .ParameterRangeBuilder)
		{ CompensatedChannelsOffset = offset }
		).ToArray();
}
public override ushort RenraTroComponentsChannelNumber
{
 get
{
// The ushort and uint are added as uint and then truncated back to ushort, wrapping in an
// unchecked context. For example, a base number of 3 with an offset of 8 reports 11.
return(
	(ushort) (base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset)
	);
}

}
/// <summary>
/// This supplies StoreProvider with the Name parameter, which RefreshName writes to. A null result
/// makes RefreshName skip the write.
/// </summary>
protected override PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter ResolveAssembly
{
 get
{
return GetDeviceParameter<StringDeviceParameter>( CompensatedAudioInputChannelParameterId.Name
);
}

}
public override
	SeverityTraceSource Trace
{
	get { return trace ;}
}
private void PrepareParameters()
{
// Every parameter in EnableConfig receives this channel, passed as object, with the flag true.
foreach( var parameter in EnableConfig)
{
parameter. CloseEditorAndTestStream ((Object)this , true) ;
}
}
}
}
