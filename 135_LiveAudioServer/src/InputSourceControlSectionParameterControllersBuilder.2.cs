/*
 * Builds the input source control section's parameter controllers along with the extra assigner
 * functions that sit beside them, and exposes the function names the section uses. The static
 * constructor fixes those names from parameter ids and sets up the gain compensation LED table.
 * BuildParameterControllers uses one controller factory to create the controllers and to link gain
 * to gain offset. It also wraps further function ids in momentary, nudge, LED, family, ownership,
 * emulator and named assigner functions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.IO.Control.Legacy;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	[Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
	internal sealed class InputSourceControlSectionParameterControllersBuilder : IBuildsInputSourceControlSectionParameterControllers
	{
		/// <summary>
		/// LED state handed to RealToLed as its default, separate from the threshold table:
		/// flashing yellow against off.
		/// </summary>
		private static readonly LedValueEventArgs gainCompensationDefaultLed;

		/// <summary>
		/// Threshold table for the compensating trim LED; SortedDictionary keeps the keys
		/// ascending, with 0 mapped to off and 1E-06 to flashing red.
		/// </summary>
		private static readonly SortedDictionary<double, LedValueEventArgs> gainCompensationLedThresholds;

		private static readonly String compensatedGainFunctionName;

		private static readonly String netIoMicGainFunctionName;

		private static readonly String netIoMicGainCompPointFunctionName;

		private static readonly String netIoPadFunctionName;

		private static readonly String netIoPadAmountFunctionName;

		private static readonly String netIoAutoPadFunctionName;

		/// <summary>
		/// Shared with InputSourceControlParameterNames, so both expose the same set instance.
		/// </summary>
		public HashSet<String> FunctionNameStems
		{
			get
			{
				return InputSourceControlParameterNames.FunctionNameStems;
			}
		}

		public String CompensatedGainFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.compensatedGainFunctionName;
			}
		}

		public String NetIoMicGainFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.netIoMicGainFunctionName;
			}
		}

		public String NetIoMicGainCompPointFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.netIoMicGainCompPointFunctionName;
			}
		}

		public String NetIoPadFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.netIoPadFunctionName;
			}
		}

		public String NetIoPadAmountFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.netIoPadAmountFunctionName;
			}
		}

		public String NetIoAutoPadFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.netIoAutoPadFunctionName;
			}
		}

		/// <summary>
		/// Each name is the enum member's name, e.g. NetIoPad gives "NetIoPad"; the two Init calls
		/// run once, before the type is first used.
		/// </summary>
		static InputSourceControlSectionParameterControllersBuilder()
		{
			InputSourceControlSectionParameterControllersBuilder.gainCompensationDefaultLed = LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Yellow, LedColourType.Off);
			InputSourceControlSectionParameterControllersBuilder.gainCompensationLedThresholds = new SortedDictionary<Double, LedValueEventArgs>()
			{
				{ 0, LedValueEventArgs.Off },
				{ 1E-06, LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Red, LedColourType.Off) }
			};
			InputSourceControlSectionParameterControllersBuilder.compensatedGainFunctionName = InputSourceControlParameterNames.ToFunctionName(InputSourceControlParameterId.AchievedGain);
			InputSourceControlSectionParameterControllersBuilder.netIoMicGainFunctionName = InputSourceControlParameterNames.ToFunctionName(InputSourceControlParameterId.NetIoMicGain);
			InputSourceControlSectionParameterControllersBuilder.netIoMicGainCompPointFunctionName = InputSourceControlParameterNames.ToFunctionName(InputSourceControlParameterId.NetIoMicGainCompensationPoint);
			InputSourceControlSectionParameterControllersBuilder.netIoPadFunctionName = InputSourceControlParameterNames.ToFunctionName(InputSourceControlParameterId.NetIoPad);
			InputSourceControlSectionParameterControllersBuilder.netIoPadAmountFunctionName = InputSourceControlParameterNames.ToFunctionName(InputSourceControlParameterId.NetIoPadAmount);
			InputSourceControlSectionParameterControllersBuilder.netIoAutoPadFunctionName = InputSourceControlParameterNames.ToFunctionName(InputSourceControlParameterId.NetIoAutoPadEngage);
			ChannelAdcParameterSchemeConversion.Init();
			TalkbackChannelAdcParameterSchemeConversion.Init();
		}

		public InputSourceControlSectionParameterControllersBuilder()
		{
		}

		/// <summary>
		/// Returns the controllers in the dictionary's value order. The out array holds six fixed
		/// functions plus whatever the emulator and named sources yield, in this order: family,
		/// local ownership, momentary, the emulator ones, the named ones, nudge up, nudge down,
		/// then the LED function. The out array is set only on success, and an exception leaves the
		/// caller without it.
		/// </summary>
		public ParameterController[] BuildParameterControllers(Func<String, FunctionId> buildIdFromName, AutoSection autoSection, out AssignerFunction[] supplementaryAssignerFunctions)
		{
			// The factory is disposed when the block ends, after every function id has been
			// opened, and also when a step throws.
			using (WindowQueueEditorSerializer controllerFactory = new WindowQueueEditorSerializer(buildIdFromName, autoSection))
			{
				// Later steps index this dictionary directly, so a missing Gain, GainOffset,
				// Attention or LocalOwnership entry throws KeyNotFoundException, and a controller
				// of another type throws InvalidCastException.
				Dictionary<InputSourceControlParameterId, ParameterController> controllers = controllerFactory.ReduceStoreAndReplaceBuilder();
				((AnalogueGainParameterController)controllers[InputSourceControlParameterId.Gain]).AttachGainOffsetter(((GainOffsetParameterController)controllers[InputSourceControlParameterId.GainOffset]).GainOffsetter);
				FunctionId gainAuditionId = controllerFactory.OpenOptionsAndReplaceBuilder(InputSourceControlParameterId.GainAudition);
				// Adds a momentary counterpart to the gain audition function, named by prefixing
				// its name, e.g. "MomentaryX" for a function named X; only its momentary assigner
				// function is kept.
				AssignerFunction momentaryAssignerFunction = (new LatchToMomentarySwitch(gainAuditionId, String.Concat("Momentary", gainAuditionId.Name), false, null, AssignerFunctionLocation.PerPlatform)).MomentaryAssignerFunction;
				new PerRegularClearAllAttentionLedsFunction(controllerFactory.OpenOptionsAndReplaceBuilder(InputSourceControlParameterId.ClearAllAttentionLeds), (AttentionParameterController)controllers[InputSourceControlParameterId.Attention]);
				IoParametersFamilyAssignerFunction ioParametersFamilyAssignerFunction = new IoParametersFamilyAssignerFunction(controllerFactory.OpenOptionsAndReplaceBuilder(InputSourceControlParameterId.Family));
				LocalOwnershipActionAssignerFunction localOwnershipActionAssignerFunction = new LocalOwnershipActionAssignerFunction(controllerFactory.OpenOptionsAndReplaceBuilder(InputSourceControlParameterId.LocalOwnershipAction), (LocalOwnershipStateParameterController)controllers[InputSourceControlParameterId.LocalOwnership]);
				AssignerFunction[] emulatorFunctions = EmulatorProviderEditorSerializer.ReplaceBuilder(new Func<InputSourceControlParameterId, FunctionId>(controllerFactory.OpenOptionsAndReplaceBuilder)).ToArray<AssignerFunction>();
				AssignerFunction[] namedFunctions = DialogFactoryEditorSerializer.UncheckStream(new Func<InputSourceControlParameterId, String, FunctionId>(controllerFactory.OpenOptionsAndReplaceBuilder)).ToArray<AssignerFunction>();
				FunctionId compensationPointId = controllerFactory.OpenOptionsAndReplaceBuilder(InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);
				// The two switches step the active compensation point by +3 and -3. Each is named
				// with its own prefix on the point's function name and labelled "Inc" or "Dec".
				RealToDeltaSwitch nudgeIncrementSwitch = new RealToDeltaSwitch(compensationPointId, String.Concat("NudgeIncrement", compensationPointId.Name), new String[] { "Inc" }, 3, AssignerFunctionLocation.PerPlatform);
				RealToDeltaSwitch nudgeDecrementSwitch = new RealToDeltaSwitch(compensationPointId, String.Concat("NudgeDecrement", compensationPointId.Name), new String[] { "Dec" }, -3, AssignerFunctionLocation.PerPlatform);
				FunctionId compensatingTrimId = controllerFactory.OpenOptionsAndReplaceBuilder(InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);
				// Shows the compensating trim as an LED using the shared threshold table and
				// default, with three label lengths.
				RealToLed realToLed = new RealToLed(compensatingTrimId, String.Concat("LedStatus", compensatingTrimId.Name), new String[] { "GCSt", "Gain Comp Status", "Gain Compensation Status" }, InputSourceControlSectionParameterControllersBuilder.gainCompensationLedThresholds, InputSourceControlSectionParameterControllersBuilder.gainCompensationDefaultLed, AssignerFunctionLocation.PerPlatform);
				// Flatten joins the groups in the order listed, which fixes the positions in the
				// returned array.
				supplementaryAssignerFunctions = Enumerables.Flatten<AssignerFunction>(new IEnumerable<AssignerFunction>[] { new AssignerFunction[] { ioParametersFamilyAssignerFunction, localOwnershipActionAssignerFunction, momentaryAssignerFunction }, emulatorFunctions, namedFunctions, new AssignerFunction[] { nudgeIncrementSwitch.SwitchFunction, nudgeDecrementSwitch.SwitchFunction, realToLed.LedFunction } }).ToArray<AssignerFunction>();
				return controllers.Values.ToArray<ParameterController>();
			}
		}
	}
}
