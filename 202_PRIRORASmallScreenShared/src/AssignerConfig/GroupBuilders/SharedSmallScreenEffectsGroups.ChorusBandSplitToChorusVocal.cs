/*
 * Builds the assigner control groups and effect function groups for four chorus effect variants
 * (band-split, guitar, stereo and vocal) as private static helpers of the partial effects group
 * builder. Each control builder derives its group id from the given control group specifier and a
 * fixed base name, then chains AddControl calls that mostly alternate an encoder control with its
 * display control. Each function builder does the same with a function group specifier, creates an
 * EffectFunctionGroup tagged with the matching EffectsRackType, and chains AddFunction calls. For
 * the band-split, guitar and stereo variants, the function list has as many entries as the control
 * list, in the same parameter order.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using System.Text;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
		/// <summary>
		/// Returns the band-split chorus control group with 16 controls. There is one encoder and
		/// one display control for each of eight parameters: mix, low, mid and high mod rate and
		/// mod depth, and band mix. All of them carry the FxChorusBandSplit prefix.
		/// </summary>
		private static ControlGroup BuildChorusBandSplitControlGroup(ControlGroupSpecifier nameToken)
		{
			// The whole group is one fluent expression ended by the lone semicolon below, so a new
			// control is added by inserting another AddControl line before it. An encoder and its
			// Display control stay next to each other, as in every pair here.
			return new ControlGroup(nameToken.ToControlGroupId("FxChorusBandSplit"))
		
			.AddControl("FxChorusBandSplit.Mix")														//Encoder
			.AddControl("FxChorusBandSplit.MixDisplay")													//Gui
			.AddControl("FxChorusBandSplit.ModRateLow")													//Encoder
			.AddControl("FxChorusBandSplit.ModRateLowDisplay")												//Gui
			.AddControl("FxChorusBandSplit.ModDepthLow")													//Encoder
			.AddControl("FxChorusBandSplit.ModDepthLowDisplay")													//Gui
			.AddControl("FxChorusBandSplit.ModRateMid")													//Encoder
			.AddControl("FxChorusBandSplit.ModRateMidDisplay")													//Gui
			.AddControl("FxChorusBandSplit.ModDepthMid")													//Encoder
			.AddControl("FxChorusBandSplit.ModDepthMidDisplay")													//Gui
			.AddControl("FxChorusBandSplit.ModRateHigh")													//Encoder
			.AddControl("FxChorusBandSplit.ModRateHighDisplay")													//Gui
			.AddControl("FxChorusBandSplit.ModDepthHigh")													//Encoder
			.AddControl("FxChorusBandSplit.ModDepthHighDisplay")													//Gui
			.AddControl("FxChorusBandSplit.BandMix")													//Encoder
			.AddControl("FxChorusBandSplit.BandMixDisplay")													//Gui
			
			;
		}

		

		/// <summary>
		/// Builds the band-split function group. Each of the eight parameter functions is added
		/// twice, giving 16 entries, which matches the count and order of the 16 controls in
		/// BuildChorusBandSplitControlGroup.
		/// </summary>
		private static FunctionGroup BuildChorusBandSplitFunctionGroup(FunctionGroupSpecifier nameToken)
		{
			// The EffectsRackType argument binds this group to the band-split rack. Every entry
			// below uses PerRackObject regularity, the same two zero arguments and the AudioServer
			// location, so only the function name differs.
			return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxChorusBandSplitFunctions"), EffectsRackType.ChorusBandSplit)
				//--------------------------------------
				// Functions
				//--------------------------------------
			  
				
				.AddFunction("ChorusBandSplitMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModRateLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModRateLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModDepthLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModDepthLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModRateMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModRateMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModDepthMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModDepthMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModRateHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModRateHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModDepthHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitModDepthHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitBandMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusBandSplitBandMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				
				;
		}

		/// <summary>
		/// Returns the guitar chorus control group with 15 controls. There are seven encoder and
		/// display pairs, for mix, mod rate, mod depth, width and low, mid and high tone, plus a
		/// single BassModeButton that has no display partner.
		/// </summary>
		private static ControlGroup BuildChorusGuitarControlGroup(ControlGroupSpecifier nameToken)
		{
			// The id base name "FxChorusGuitar" is the same prefix every control name below uses.
			return new ControlGroup(nameToken.ToControlGroupId("FxChorusGuitar"))
		
			.AddControl("FxChorusGuitar.Mix")														//Encoder
			.AddControl("FxChorusGuitar.MixDisplay")													//Gui
			.AddControl("FxChorusGuitar.ModRate")													//Encoder
			.AddControl("FxChorusGuitar.ModRateDisplay")												//Gui
			.AddControl("FxChorusGuitar.ModDepth")													//Encoder
			.AddControl("FxChorusGuitar.ModDepthDisplay")													//Gui
			.AddControl("FxChorusGuitar.Width")													//Encoder
			.AddControl("FxChorusGuitar.WidthDisplay")													//Gui
			.AddControl("FxChorusGuitar.ToneLow")													//Encoder
			.AddControl("FxChorusGuitar.ToneLowDisplay")													//Gui
			.AddControl("FxChorusGuitar.ToneMid")													//Encoder
			.AddControl("FxChorusGuitar.ToneMidDisplay")													//Gui
			.AddControl("FxChorusGuitar.ToneHigh")													//Encoder
			.AddControl("FxChorusGuitar.ToneHighDisplay")													//Gui
			.AddControl("FxChorusGuitar.BassModeButton")
			
			;
		}

		

		/// <summary>
		/// Builds the guitar function group. The seven paired parameters each appear twice and
		/// ChorusGuitarBassMode appears once, giving 15 entries that line up with the 15 guitar
		/// controls. The single bass mode entry mirrors the lone BassModeButton.
		/// </summary>
		private static FunctionGroup BuildChorusGuitarFunctionGroup(FunctionGroupSpecifier nameToken)
		{
			// The group is tagged with EffectsRackType.ChorusGuitar. All entries share the same
			// regularity, zero arguments and AudioServer location as the other chorus groups in
			// this class.
			return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxChorusGuitarFunctions"), EffectsRackType.ChorusGuitar)
				//--------------------------------------
				// Functions
				//--------------------------------------
			  
				
				.AddFunction("ChorusGuitarMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarToneLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarToneLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarToneMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarToneMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarToneHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarToneHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusGuitarBassMode", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				
				;
		}

		/// <summary>
		/// Returns the stereo chorus control group with 12 controls. There are four encoder and
		/// display pairs, for mix, mod rate, mod depth and width, followed by four voice-count
		/// buttons (two, four, six and eight) that have no display controls.
		/// </summary>
		private static ControlGroup BuildChorusStereoControlGroup(ControlGroupSpecifier nameToken)
		{
			// The id base name "FxChorusStereo" matches the prefix of every control added below.
			return new ControlGroup(nameToken.ToControlGroupId("FxChorusStereo"))
		
			.AddControl("FxChorusStereo.Mix")														//Encoder
			.AddControl("FxChorusStereo.MixDisplay")													//Gui
			.AddControl("FxChorusStereo.ModRate")													//Encoder
			.AddControl("FxChorusStereo.ModRateDisplay")												//Gui
			.AddControl("FxChorusStereo.ModDepth")													//Encoder
			.AddControl("FxChorusStereo.ModDepthDisplay")													//Gui
			.AddControl("FxChorusStereo.Width")													//Encoder
			.AddControl("FxChorusStereo.WidthDisplay")													//Gui
			.AddControl("FxChorusStereo.VoicesTwo")
			.AddControl("FxChorusStereo.VoicesFour")
			.AddControl("FxChorusStereo.VoicesSix")
			.AddControl("FxChorusStereo.VoicesEight")
			
			;
		}

		

		/// <summary>
		/// Builds the stereo function group. Mix, mod rate, mod depth and width each appear twice,
		/// and each voice-count function appears once, giving 12 entries in the same order as the
		/// 12 stereo controls.
		/// </summary>
		private static FunctionGroup BuildChorusStereoFunctionGroup(FunctionGroupSpecifier nameToken)
		{
			// The group is tagged with EffectsRackType.ChorusStereo. Its entries use the same
			// PerRackObject, zero, zero and AudioServer arguments as the other chorus function
			// groups.
			return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxChorusStereoFunctions"), EffectsRackType.ChorusStereo)
				//--------------------------------------
				// Functions
				//--------------------------------------
			  
				
				.AddFunction("ChorusStereoMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusStereoMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusStereoModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusStereoModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusStereoModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusStereoModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusStereoWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusStereoWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusStereoVoicesTwo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusStereoVoicesFour", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusStereoVoicesSix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("ChorusStereoVoicesEight", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				
				;
		}

		/// <summary>
		/// Returns the vocal chorus control group. It has the same 12-control layout as the stereo
		/// group: four encoder and display pairs (mix, mod rate, mod depth, width) and four
		/// voice-count buttons, all under the FxChorusVocal prefix.
		/// </summary>
		private static ControlGroup BuildChorusVocalControlGroup(ControlGroupSpecifier nameToken)
		{
			// The id comes from the specifier and the base name "FxChorusVocal", which keeps it
			// apart from the stereo group despite the identical control layout.
			return new ControlGroup(nameToken.ToControlGroupId("FxChorusVocal"))
		
			.AddControl("FxChorusVocal.Mix")														//Encoder
			.AddControl("FxChorusVocal.MixDisplay")													//Gui
			.AddControl("FxChorusVocal.ModRate")													//Encoder
			.AddControl("FxChorusVocal.ModRateDisplay")												//Gui
			.AddControl("FxChorusVocal.ModDepth")													//Encoder
			.AddControl("FxChorusVocal.ModDepthDisplay")													//Gui
			.AddControl("FxChorusVocal.Width")													//Encoder
			.AddControl("FxChorusVocal.WidthDisplay")													//Gui
			.AddControl("FxChorusVocal.VoicesTwo")
			.AddControl("FxChorusVocal.VoicesFour")
			.AddControl("FxChorusVocal.VoicesSix")
			.AddControl("FxChorusVocal.VoicesEight")
			
			;
		}

	}
}
