/*
 * Maps each parameter id of a compensated analogue input channel to the factory type that builds
 * its parameter, and exposes the map to the PageSetRegistryTree base through TestStream. The MEF
 * Export with the Shared creation policy makes the container supply one shared instance under the
 * ConfigTypeRegistryTree contract. DiskTable is keyed on the same id type, so these are the
 * parameters each compensated input channel gets.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
namespace PRIRORA.DanteStageBox.Driver
{
/// <summary>
/// Parameter factory map for compensated audio input channels.
/// </summary>
[Export(typeof (global::IODevice.ConfigTypeRegistryTree))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class BitmapResolver
	:
	global::IODevice.PageSetRegistryTree<CompensatedAudioInputChannelParameterId>
{
/// <summary>
/// Gets a dictionary relating each parameter id to its factory type.
/// </summary>
protected override System.Collections.Generic.Dictionary<CompensatedAudioInputChannelParameterId, System.Type>
TestStream => factoryTypes;

/// <summary>
/// There are nineteen entries. GainParameterFactory serves six ids: Gain, TetherAttenuation,
/// InputHPFFrequency, PinkNoise, Analogue and ADAT. SwitchParameterFactory serves six flags:
/// Signal, SingleRunEnabled, TapeEqualiserEnabled, TransientEnhanceEnabled, Greenback and
/// PhaseInvert. LedColour and InputMode use factories nested in their own parameter classes, and
/// the two ownership ids use the ownership parameters' factories. DiskTable looks up Name as a
/// StringDeviceParameter to write the channel name, so a change to the Name factory changes what
/// that lookup finds. The map is static, and a duplicate key would make Add throw during type
/// initialization.
/// </summary>
private static readonly System.Collections.Generic.Dictionary<CompensatedAudioInputChannelParameterId, System.Type> factoryTypes = new System.Collections.Generic.Dictionary
		<CompensatedAudioInputChannelParameterId , System.Type>()
{
	{ CompensatedAudioInputChannelParameterId.Name , typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.LedColour , typeof(LedColourDeviceParameter. Factory)} , 
	{ CompensatedAudioInputChannelParameterId.Meter , typeof(PRIRORA.TempestDante.IODevice.Construction.MeterSlotParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.Overload , typeof(PRIRORA.TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.Signal , typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.InputMode , typeof(AnalogueInputModeDeviceParameter.ParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.Gain , typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.TetherAttenuation , typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.SingleRunEnabled , typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.TapeEqualiserEnabled , typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.TransientEnhanceEnabled , typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.Greenback , typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.PhaseInvert , typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.OwnerName , typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) } , 
	{ CompensatedAudioInputChannelParameterId.LocalState , typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) } , 
	{ CompensatedAudioInputChannelParameterId.InputHPFFrequency , typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.PinkNoise , typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.Analogue , typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) } , 
	{ CompensatedAudioInputChannelParameterId.ADAT , typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) } , 
};
}
}
