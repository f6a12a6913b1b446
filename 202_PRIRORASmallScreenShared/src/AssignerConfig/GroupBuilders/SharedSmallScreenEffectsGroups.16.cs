using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
	public class SharedSmallScreenEffectsGroups : GroupBuilder
	{
		/// <summary>
		/// Builds the multiband compressor function group for the BuiltInMasteringFxFive rack. It
		/// holds the crossover and key functions, one button sub-group per band, three band meters
		/// and a blank per-band panel slot.
		/// </summary>
		static FunctionGroup RegisterStore (FunctionGroupSpecifier nameToken)
		{
			// Array order fixes the band index used below: Low is 0, Mid is 1 and High is 2.
			// Reordering or inserting a name shifts every band's index, group id and meter.
			string [] attackTimes = { "Low", "Mid", "High" };

			//This is then looped through using the attack times array, while each iteration of this we add the function to each attack time, so Low, Mid, High 
			FunctionGroup multiBandWideBandFunctions = new EffectFunctionGroup (nameToken.ToFunctionGroupId ("FxMultiBandCompFunctions"), EffectsRackType.BuiltInMasteringFxFive, null)
				.AddFunction ("MultiBandCompLowFreq", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiBandCompLowFreq", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiBandCompHighFreq", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiBandCompHighFreq", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiBandCompMomentaryScSolo", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiBandCompUseExternalKey", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack);
			// Each band's sub-group id is the band name plus "ButtonFunctions", e.g.
			// "MidButtonFunctions". Its reset function carries index n, so the reset for Mid
			// targets band 1.
			for (int n = 0; n < attackTimes.Length; n++)
			{
				multiBandWideBandFunctions.AddFunctionGroup (new EffectFunctionGroup (nameToken.ToFunctionGroupId (attackTimes [n] + "ButtonFunctions"), EffectsRackType.BuiltInMasteringFxFive, null)
					.AddFunction ("SelectMultiBandComp" + attackTimes [n])
					.AddFunction ("MultiBandCompResetBand", AssignerRegularity.EffectsPanel, 0, n, AssignerFunctionLocation.EffectsRack));
            }

			// One meter per band, indices 0 to 2, in the same Low, Mid, High order as attackTimes.
			multiBandWideBandFunctions.AddFunction ("MultiBandCompMeter", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiBandCompMeter", AssignerRegularity.EffectsPanel, 0, 1, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiBandCompMeter", AssignerRegularity.EffectsPanel, 0, 2, AssignerFunctionLocation.EffectsRack)
				.AddBlankFunctionGroup ("PerBandPanelFunctions");
			// This loop counts from 1 so group ids end ".1" to ".3", while the function index
			// stays zero-based. For example, n = 2 gives the id suffix ".2" and band index 1
			// (Mid).
			for (int n = 1; n <= attackTimes.Length; n++)
			{
				int currentIndex = n - 1;
				new EffectFunctionGroup (nameToken.ToFunctionGroupId ("FxMultiBandCompPerBandPanelFunctions." + n), EffectsRackType.BuiltInMasteringFxFive, null)
					.AddFunction ("MultiBandCompThreshold", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompThreshold", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompRatio", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompRatio", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompAttack", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompAttack", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompRelease", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompRelease", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompKnee", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompKnee", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompMaxGR", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompMaxGR", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompMakeUp", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack)
					.AddFunction ("MultiBandCompMakeUp", AssignerRegularity.EffectsPanel, 0, currentIndex, AssignerFunctionLocation.EffectsRack);
			}
			return multiBandWideBandFunctions;
		}

		/// <summary>
		/// Builds the control list for the multi-format monitoring effect. Every id is prefixed
		/// "FxMultiFormatMonitoring." so it falls under this group's name.
		/// </summary>
		static ControlGroup QuoteMemory (ControlGroupSpecifier nameToken)
		{
			ControlGroup result = new ControlGroup (nameToken.ToControlGroupId ("FxMultiFormatMonitoring"))

							.AddControl ("FxMultiFormatMonitoring.MonoState")
							.AddControl ("FxMultiFormatMonitoring.InvertLeft")
							.AddControl ("FxMultiFormatMonitoring.MonoFromLeft")
							.AddControl ("FxMultiFormatMonitoring.MonoFromRight")
							.AddControl ("FxMultiFormatMonitoring.MonoFromLeftAndRight")
							.AddControl ("FxMultiFormatMonitoring.MonoToLeft")
							.AddControl ("FxMultiFormatMonitoring.MonoToRight")
							.AddControl ("FxMultiFormatMonitoring.MonoToLeftAndRight")
							.AddControl ("FxMultiFormatMonitoring.LeftRightReverse")
							.AddControl ("FxMultiFormatMonitoring.MainFolddown")
							.AddControl ("FxMultiFormatMonitoring.AlternateFolddown")
							.AddControl ("FxMultiFormatMonitoring.FolddownState")
							.AddControl ("FxMultiFormatMonitoring.BassManagementState")
							.AddControl ("FxMultiFormatMonitoring.BassManagementCrossoverFreq")
							.AddControl ("FxMultiFormatMonitoring.BassManagementCrossoverFreqLabel")
							.AddControl ("FxMultiFormatMonitoring.BassManagementLevel")
							.AddControl ("FxMultiFormatMonitoring.BassManagementLevelLabel");

			// Three high-pass order controls, suffixed .0 to .2. The count matches the three HP
			// order functions (Two, Three, Four) added in SelectPackage.
			for (int n = 0; n < 3; n++)
			{
				result.AddControl ("FxMultiFormatMonitoring.BassManagementHpOrder." + n);
			}

			// Three low-pass order controls, suffixed .0 to .2. The count matches the three LP
			// order functions in SelectPackage.
			for (int n = 0; n < 3; n++)
			{
				result.AddControl ("FxMultiFormatMonitoring.BassManagementLpOrder." + n);
			}

			result.AddControl ("FxMultiFormatMonitoring.Mute")
				.AddControl ("FxMultiFormatMonitoring.Solo");

			// Six per-leg mute controls, MuteLeg.0 to MuteLeg.5. The count must match the six
			// MultiFormatMonitoringMute functions in SelectPackage, which use the same 0 to 5
			// indices.
			for (int n = 0; n < 6; n++)
			{
				result.AddControl ("FxMultiFormatMonitoring.MuteLeg." + n);
			}

			return result;
		}

		/// <summary>
		/// Builds the multi-format monitoring function group. It targets BuiltInMasteringFxSixDa,
		/// not the FxFive rack used by the multiband compressor.
		/// </summary>
		static FunctionGroup SelectPackage (FunctionGroupSpecifier nameToken)
		{
			FunctionGroup multiFormatMonitoringFunctions = new EffectFunctionGroup (nameToken.ToFunctionGroupId ("FxMultiFormatMonitoringFunctions"), EffectsRackType.BuiltInMasteringFxSixDa, null)
				.AddFunction ("MultiFormatMonitoringMonoState", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringInvertLeft", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringMonoFromLeft", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringMonoFromRight", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringMonoFromLeftAndRight", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringMonoToLeft", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringMonoToRight", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringMonoToLeftAndRight", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringLeftRightReverse", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringMainFolddown", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringAlternateFolddown", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringFolddownIn", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringBassMgmtIn", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringBassMgmtCrossover", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringBassMgmtCrossover", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringBassMgmtLevel", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringBassMgmtLevel", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringBassMgmtHPOrderTwo", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringBassMgmtHPOrderThree", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringBassMgmtHPOrderFour", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringBassMgmtLPOrderTwo", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringBassMgmtLPOrderThree", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringBassMgmtLPOrderFour", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringMuteMode", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack)
				.AddFunction ("MultiFormatMonitoringSoloMode", AssignerRegularity.EffectsPanel, 0, 0, AssignerFunctionLocation.EffectsRack);

			// Leg mutes share one function name and differ only by index n (0 to 5). Leg 3, for
			// example, is the Mute function with index 3.
			for (int n = 0; n < 6; n++)
			{
				multiFormatMonitoringFunctions.AddFunction ("MultiFormatMonitoringMute", AssignerRegularity.EffectsPanel, 0, n, AssignerFunctionLocation.EffectsRack);
			}
			return multiFormatMonitoringFunctions;
		}
	}
}
