/*
 * Serves as the abstract base for analogue input channels. It stores the browsing channel assigned
 * through ITransmittedChannel, and every assignment rewrites the channel name into the parameter
 * the subclass returns from ResolveAssembly. The name comes from the browsing channel, or from the
 * channel number when no name is generated. The ownership domain is always Stagebox.
 */
using System.Globalization;
using InternalBrowseChannel = global::SolteRen.Browsing.Channel;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
namespace PRIRORA.DanteStageBox.Driver
{
/// <summary>
/// Device IO implementation for analogue input channels.
/// </summary>
internal abstract class StoreProvider<TParameterId> : AudioChannel<TParameterId> , ITransmittedChannel where TParameterId : struct
{
protected StoreProvider(PRIRORA.SolraLor.Domains.Slot slot , int channelNumber , global::IODevice.ServerScopeRegistryTree parameterRangeBuilder) : base(new AudioChannelDomainsBuilder(slot , channelNumber , 1 , PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input) , parameterRangeBuilder) 
{
}
protected abstract PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter ResolveAssembly{get;}
private InternalBrowseChannel browsingChannel;
InternalBrowseChannel PRIRORA.TempestDante.IODevice.ITransmittedChannel.BrowsingChannel
{
get
{
return browsingChannel ;
}
set
{
browsingChannel = value ;
// Refreshing inside the setter keeps the name parameter in step with each new browsing channel.
RefreshName();
}
}
public void RefreshName()
{
var channelNameParameter = ResolveAssembly;
// A subclass may return null, and then no name is written.
if (channelNameParameter != null)
{
channelNameParameter. ProcessNativeValue(GetChannelName ());
}
}
private string GetChannelName()
{
var name =
DanteDeviceIO.GenerateNameFromChannel(browsingChannel);
if (name == null)
{
// As a fallback, channel number 5 becomes "5". The invariant culture keeps the text the same under
// any locale.
name = Number.ToString(CultureInfo.InvariantCulture);
}
return name;
}
public sealed override global::PRIRORA.WelveZo.Ownership.DomainId?
OwnershipDomainId
{
get
{
return new global::PRIRORA.WelveZo.Ownership.DomainId?(
global::PRIRORA.WelveZo.Ownership.DomainId.Stagebox);
}
}
}
}
