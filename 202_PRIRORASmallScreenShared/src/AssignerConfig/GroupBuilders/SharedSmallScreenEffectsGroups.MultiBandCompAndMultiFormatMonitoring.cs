/*
 * Builds the assigner groups for two effects racks: a function group for the multi-band
 * compressor, and a control group plus a matching function group for multi-format monitoring. Each
 * builder passes a fixed base name through the specifier token to get the group id, chains
 * AddFunction or AddControl calls in a fixed order, and returns the group. Every function with
 * explicit arguments is registered as PerRackObject on the AudioServer, and its fourth argument
 * carries an index: a band 0 to 2 for the compressor, or a leg 0 to 5 for the monitoring mutes.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
	public partial class SharedSmallScreenEffectsGroups : GroupBuilder
	{
		/// <summary>
		/// Returns one EffectFunctionGroup for the MultiBandComp rack. It starts with the wide-band
		/// functions, then adds one nested button group per band, then three meter functions and a
		/// blank group named PerBandPanelFunctions.
		/// </summary>
		static FunctionGroup BuildMultiBandCompFunctionGroup (FunctionGroupSpecifier nameToken)
		{
			// The position in this array is the band index, so Low is 0, Mid is 1 and High is 2.
			// The button-group loop takes its count from the array's length, but the meter indices
			// further down are written out by hand and have to be kept in step with it.
			string [] attackTimes = { "Low", "Mid", "High" };

			//This is then looped through using the attack times array, while each iteration of this we add the function to each attack time, so Low, Mid, High 
			FunctionGroup multiBandWideBandFunctions = new EffectFunctionGroup (nameToken.ToFunctionGroupId ("FxMultiBandCompFunctions"), EffectsRackType.MultiBandComp, null)
				.AddFunction ("MultiBandCompLowFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiBandCompLowFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiBandCompHighFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiBandCompHighFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiBandCompMomentaryScSolo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiBandCompUseExternalKey", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
			// For example, at n = 1 the nested group id is built from "MidButtonFunctions". The
			// group holds SelectMultiBandCompMid and a MultiBandCompResetBand entry with index 1,
			// which matches Mid's position in attackTimes.
			for (int n = 0; n < attackTimes.Length; n++)
			{
				// The Select function uses the name-only AddFunction overload, so its regularity,
				// indices and location come from that overload's defaults rather than being set
				// here like the reset entry's.
				multiBandWideBandFunctions.AddFunctionGroup (new EffectFunctionGroup (nameToken.ToFunctionGroupId (attackTimes [n] + "ButtonFunctions"), EffectsRackType.MultiBandComp, null)
					.AddFunction ("SelectMultiBandComp" + attackTimes [n])
					.AddFunction ("MultiBandCompResetBand", AssignerRegularity.PerRackObject, 0, n, AssignerFunctionLocation.AudioServer));
            }

			// These meter calls run after the band loop, on the same root group. The literal
			// indices 0, 1 and 2 stand for Low, Mid and High, and would not follow a change to
			// attackTimes.
			multiBandWideBandFunctions.AddFunction ("MultiBandCompMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiBandCompMeter", AssignerRegularity.PerRackObject, 0, 1, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiBandCompMeter", AssignerRegularity.PerRackObject, 0, 2, AssignerFunctionLocation.AudioServer)
				.AddBlankFunctionGroup ("PerBandPanelFunctions");
			for (int n = 1; n <= attackTimes.Length; n++)
			{
				int currentIndex = n - 1;
				new EffectFunctionGroup (nameToken.ToFunctionGroupId ("FxMultiBandCompPerBandPanelFunctions." + n), EffectsRackType.MultiBandComp, null)
					.AddFunction ("MultiBandCompThreshold", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompThreshold", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompRatio", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompRatio", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompAttack", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompAttack", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompRelease", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompRelease", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompKnee", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompKnee", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompMaxGR", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompMaxGR", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompMakeUp", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer)
					.AddFunction ("MultiBandCompMakeUp", AssignerRegularity.PerRackObject, 0, currentIndex, AssignerFunctionLocation.AudioServer);
			}
			// The caller receives only the root group; the Low, Mid and High button groups are
			// reached through it as nested groups.
			return multiBandWideBandFunctions;
		}

		/// <summary>
		/// Builds the monitoring control group with 31 names: 17 fixed controls, three HP order,
		/// three LP order, Mute, Solo and six leg mutes. Read in order, these names line up one for
		/// one with the 31 functions from BuildMultiFormatMonitoringFunctionGroup; for example,
		/// CrossoverFreq and CrossoverFreqLabel sit opposite its two BassMgmtCrossover entries.
		/// </summary>
		static ControlGroup BuildMultiFormatMonitoringControlGroup (ControlGroupSpecifier nameToken)
		{
			// Every control name carries the same "FxMultiFormatMonitoring." prefix as the string
			// that ToControlGroupId turns into the group id.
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
			// order functions (Two, Three, Four) added in BuildMultiFormatMonitoringFunctionGroup.
			for (int n = 0; n < 3; n++)
			{
				// The suffix is the loop counter, not a filter order. BassManagementHpOrder.0
				// lines up with HPOrderTwo and .2 lines up with HPOrderFour.
				result.AddControl ("FxMultiFormatMonitoring.BassManagementHpOrder." + n);
			}

			// Three low-pass order controls, suffixed .0 to .2. The count matches the three LP
			// order functions in BuildMultiFormatMonitoringFunctionGroup.
			for (int n = 0; n < 3; n++)
			{
				// The same counter scheme applies here: .0 sits opposite LPOrderTwo, .1 opposite
				// LPOrderThree and .2 opposite LPOrderFour.
				result.AddControl ("FxMultiFormatMonitoring.BassManagementLpOrder." + n);
			}

			// Mute and Solo line up with MuteMode and SoloMode, the last two fixed functions, and
			// come before the per-leg mutes in both lists.
			result.AddControl ("FxMultiFormatMonitoring.Mute")
				.AddControl ("FxMultiFormatMonitoring.Solo");

			// Six per-leg mute controls, MuteLeg.0 to MuteLeg.5. The count must match the six
			// MultiFormatMonitoringMute functions in BuildMultiFormatMonitoringFunctionGroup, which use the same 0 to 5
			// indices.
			for (int n = 0; n < 6; n++)
			{
				result.AddControl ("FxMultiFormatMonitoring.MuteLeg." + n);
			}

			return result;
		}

		/// <summary>
		/// Returns one EffectFunctionGroup for the MultiFormatMonitoring rack. It holds 25 fixed
		/// functions at index 0, followed by six per-leg mute functions.
		/// </summary>
		static FunctionGroup BuildMultiFormatMonitoringFunctionGroup (FunctionGroupSpecifier nameToken)
		{
			// BassMgmtCrossover and BassMgmtLevel are each added twice with identical arguments.
			// This keeps the function count equal to the control list, where each of those
			// parameters has both a value control and a label control.
			FunctionGroup multiFormatMonitoringFunctions = new EffectFunctionGroup (nameToken.ToFunctionGroupId ("FxMultiFormatMonitoringFunctions"), EffectsRackType.MultiFormatMonitoring, null)
				.AddFunction ("MultiFormatMonitoringMonoState", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringInvertLeft", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringMonoFromLeft", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringMonoFromRight", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringMonoFromLeftAndRight", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringMonoToLeft", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringMonoToRight", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringMonoToLeftAndRight", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringLeftRightReverse", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringMainFolddown", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringAlternateFolddown", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringFolddownIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringBassMgmtIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringBassMgmtCrossover", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringBassMgmtCrossover", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringBassMgmtLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringBassMgmtLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringBassMgmtHPOrderTwo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringBassMgmtHPOrderThree", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringBassMgmtHPOrderFour", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringBassMgmtLPOrderTwo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringBassMgmtLPOrderThree", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringBassMgmtLPOrderFour", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringMuteMode", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction ("MultiFormatMonitoringSoloMode", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);

			// The loop counter becomes the fourth argument, so the six MultiFormatMonitoringMute
			// entries differ only by leg index 0 to 5, while every fixed entry above uses index 0.
			for (int n = 0; n < 6; n++)
			{
				multiFormatMonitoringFunctions.AddFunction ("MultiFormatMonitoringMute", AssignerRegularity.PerRackObject, 0, n, AssignerFunctionLocation.AudioServer);
			}
			// The group returned here holds 31 entries, the same count as the control group from
			// BuildMultiFormatMonitoringControlGroup.
			return multiFormatMonitoringFunctions;
		}
	}
}
