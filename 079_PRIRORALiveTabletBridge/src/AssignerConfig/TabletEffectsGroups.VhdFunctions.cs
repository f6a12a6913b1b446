/*
 * Builds the VHD effects function group for the tablet as one fluent chain: an effect group tied
 * to the VHD rack type is created, then function names are appended one after another. Every entry
 * uses per-rack-object regularity, zero for both numeric arguments and the audio server as its
 * location, so the entries differ only by name.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
	public partial class TabletEffectsGroups : GroupBuilder
	{
		/// <summary>
		/// Returns the finished group; the function group id is derived from the caller's specifier
		/// combined with the fixed name FxVhdFunctions.
		/// </summary>
		private static FunctionGroup BuildVhdFunctionGroup( FunctionGroupSpecifier groupSpec )
		{
			// The cast to FunctionGroup lets the AddFunction chain be returned directly as the
			// declared type; the order of the calls sets the order in which the names are added.
			return ( (FunctionGroup) new EffectFunctionGroup( groupSpec.ToFunctionGroupId( @"FxVhdFunctions" ), EffectsRackType.VHD, null ) )
				.AddFunction( @"VhdInGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer )
				.AddFunction( @"VhdInGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer )
				.AddFunction( @"VhdInputMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer )
				.AddFunction( @"VhdEffect", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer )
				.AddFunction( @"VhdEffect", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer )
				.AddFunction( @"VhdClip", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer )
				.AddFunction( @"VhdCurve", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer )
				.AddFunction( @"VhdCurve", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer )
				.AddFunction( @"VhdOrder", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer )
				.AddFunction( @"VhdOrder", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer )
				.AddFunction( @"VhdOutGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer )
				.AddFunction( @"VhdOutGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer );
		}
	}
}
