/*
 * Builds the parameter controllers and extra assigner functions for an input-source control
 * section, and wires hardware port handlers into the audio engine at server start. Both classes
 * are exported through MEF. InputSourceControlSectionParameterControllersBuilder computes its
 * function names once in its static constructor and exposes them through properties.
 * BuildParameterControllers uses a disposable id builder to create the controllers, links gain to
 * gain offset, and collects extra functions for audition, family, ownership, network IO gain and
 * gain compensation. LiveDualDomainBootstrapComponent does all its work in its importing
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
	/// <summary>
	/// MEF exports this under the interface, so consumers obtain it by importing
	/// IBuildsInputSourceControlSectionParameterControllers rather than by naming the class.
	/// </summary>
	[Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
	internal sealed class InputSourceControlSectionParameterControllersBuilder : IBuildsInputSourceControlSectionParameterControllers
	{
		/// <summary>
		/// None of these static fields has an initialiser; all are set in the static constructor,
		/// which runs before any property or BuildParameterControllers can read them.
		/// </summary>
		private static readonly LedValueEventArgs GainCompensationDefaultLed;

		/// <summary>
		/// SortedDictionary keeps the thresholds in ascending key order; the two keys separate a
		/// value of exactly 0.0 from values of 1E-06 and above.
		/// </summary>
		private static readonly SortedDictionary<double, LedValueEventArgs> GainCompensationLedThresholds;

		private static readonly string compensatedGainFunctionName;

		private static readonly string netIoMicGainFunctionName;

		private static readonly string netIoMicGainCompPointFunctionName;

		private static readonly string netIoPadFunctionName;

		private static readonly string netIoPadAmountFunctionName;

		private static readonly string netIoAutoPadFunctionName;

		/// <summary>
		/// Returns the set held by RegistryScopeOutlineAttribute.AttachWindow directly; no copy is
		/// made here.
		/// </summary>
		public HashSet<string> FunctionNameStems
		{
			get
			{
				return RegistryScopeOutlineAttribute.AttachWindow;
			}
		}

		/// <summary>
		/// This and the five name properties below read values fixed once by the static
		/// constructor, so they return the same strings on every call.
		/// </summary>
		public string CompensatedGainFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.compensatedGainFunctionName;
			}
		}

		public string NetIoMicGainFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.netIoMicGainFunctionName;
			}
		}

		public string NetIoMicGainCompPointFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.netIoMicGainCompPointFunctionName;
			}
		}

		public string NetIoPadFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.netIoPadFunctionName;
			}
		}

		public string NetIoPadAmountFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.netIoPadAmountFunctionName;
			}
		}

		public string NetIoAutoPadFunctionName
		{
			get
			{
				return InputSourceControlSectionParameterControllersBuilder.netIoAutoPadFunctionName;
			}
		}

		/// <summary>
		/// Controllers come from functionIdBuilder.IncreaseConfigAndReplacePage, and every further
		/// id comes from ViewAndReplacePage, all inside one using block so the builder is disposed
		/// before returning. The indexer lookups and casts need Gain, GainOffset, Attention and
		/// LocalOwnership entries of the expected controller types. A missing key throws
		/// KeyNotFoundException and a wrong type throws InvalidCastException. The out parameter is
		/// always assigned when the method returns normally.
		/// </summary>
		public ParameterController[] BuildParameterControllers(Func<string, FunctionId> buildIdFromName, AutoSection autoSection, out AssignerFunction[] supplementaryAssignerFunctions)
		{
			ParameterController[] result;
			using (RegistrySerializerOutlineAttribute functionIdBuilder = new RegistrySerializerOutlineAttribute(buildIdFromName, autoSection))
			{
				Dictionary<InputSourceControlParameterId, ParameterController> controlParameterControllers = functionIdBuilder.IncreaseConfigAndReplacePage();
				((AnalogueGainParameterController)controlParameterControllers[InputSourceControlParameterId.Gain]).AttachGainOffsetter(((GainOffsetParameterController)controlParameterControllers[InputSourceControlParameterId.GainOffset]).GainOffsetter);
				FunctionId auditionId = functionIdBuilder.ViewAndReplacePage(InputSourceControlParameterId.GainAudition);
				// Only the momentary half of the switch is kept; its name is the audition id's
				// name with "Momentary" in front, so an id named X gives "MomentaryX".
				AssignerFunction momentaryAuditionFunction = new PRIRORA.AssignerLib.Adaptors.LatchToMomentarySwitch(auditionId, "Momentary" + auditionId.Name, false, null, AssignerFunctionLocation.DeviceForLockingAndParams).MomentaryAssignerFunction;
				new PerRegularClearAllAttentionLedsFunction(functionIdBuilder.ViewAndReplacePage(InputSourceControlParameterId.ClearAllAttentionLeds), (AttentionParameterController)controlParameterControllers[InputSourceControlParameterId.Attention]);
				IoParametersFamilyAssignerFunction familyFunction = new IoParametersFamilyAssignerFunction(functionIdBuilder.ViewAndReplacePage(InputSourceControlParameterId.Family));
				LocalOwnershipActionAssignerFunction localOwnershipActionFunction = new LocalOwnershipActionAssignerFunction(functionIdBuilder.ViewAndReplacePage(InputSourceControlParameterId.LocalOwnershipAction), (LocalOwnershipStateParameterController)controlParameterControllers[InputSourceControlParameterId.LocalOwnership]);
				// ToArray is needed here because ActiveNetIoGainFunctions.Build is lazy;
				// enumerating it after the using block would call ViewAndReplacePage on a disposed
				// builder.
				AssignerFunction[] activeNetIoGainFunctions = ActiveNetIoGainFunctions.Build(new Func<InputSourceControlParameterId, FunctionId>(functionIdBuilder.ViewAndReplacePage)).ToArray<AssignerFunction>();
				AssignerFunction[] activeParameterFunctions = EditorTypeOutlineAttribute.AttachWindow(new Func<InputSourceControlParameterId, string, FunctionId>(functionIdBuilder.ViewAndReplacePage)).ToArray<AssignerFunction>();
				// Both nudge switches target this one compensation point id. They differ only in
				// name prefix, label and the signed value passed, +3.0 for increment and -3.0 for
				// decrement.
				FunctionId compensationPointId = functionIdBuilder.ViewAndReplacePage(InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);
				RealToDeltaSwitch nudgeIncrementSwitch = new RealToDeltaSwitch(compensationPointId, "NudgeIncrement" + compensationPointId.Name, new string[]
				{
					"Inc"
				}, 3.0, AssignerFunctionLocation.DeviceForLockingAndParams);
				RealToDeltaSwitch nudgeDecrementSwitch = new RealToDeltaSwitch(compensationPointId, "NudgeDecrement" + compensationPointId.Name, new string[]
				{
					"Dec"
				}, -3.0, AssignerFunctionLocation.DeviceForLockingAndParams);
				FunctionId compensatingTrimId = functionIdBuilder.ViewAndReplacePage(InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);
				// The status LED reads the compensating trim, not the compensation point, and is
				// offered under three labels from short to long; its thresholds and green default
				// come from the static fields.
				RealToLed compensationStatusLed = new RealToLed(compensatingTrimId, "LedStatus" + compensatingTrimId.Name, new string[]
				{
					"GCSt",
					"Gain Comp Status",
					"Gain Compensation Status"
				}, InputSourceControlSectionParameterControllersBuilder.GainCompensationLedThresholds, InputSourceControlSectionParameterControllersBuilder.GainCompensationDefaultLed, AssignerFunctionLocation.DeviceForLockingAndParams);
				// Flattened in a fixed order: family, local ownership and momentary audition
				// first, then the network IO gain functions and the active parameter functions,
				// then the two nudge switches and the status LED.
				supplementaryAssignerFunctions = Enumerables.Flatten<AssignerFunction>(new IEnumerable<AssignerFunction>[]
				{
					new AssignerFunction[]
					{
						familyFunction,
						localOwnershipActionFunction,
						momentaryAuditionFunction
					},
					activeNetIoGainFunctions,
					activeParameterFunctions,
					new AssignerFunction[]
					{
						nudgeIncrementSwitch.SwitchFunction,
						nudgeDecrementSwitch.SwitchFunction,
						compensationStatusLed.LedFunction
					}
				}).ToArray<AssignerFunction>();
				// Only the dictionary's controllers are returned as the result; the supplementary
				// functions go back through the out parameter alone.
				result = controlParameterControllers.Values.ToArray<ParameterController>();
			}
			return result;
		}

		/// <summary>
		/// Runs once before the type is first used. It sets the LED default and thresholds and
		/// derives each function name from its parameter id with
		/// RegistryScopeOutlineAttribute.ShowNetwork. It then calls
		/// DriveConverterOutlineAttribute.AttachWindow and
		/// FunctionSerializerOutlineAttribute.CopyBuilder.
		/// </summary>
		static InputSourceControlSectionParameterControllersBuilder()
		{
			// A lit green LED is the default passed to RealToLed in BuildParameterControllers.
			InputSourceControlSectionParameterControllersBuilder.GainCompensationDefaultLed = LedValueEventArgs.Create(LedStatus.On, LedColourType.Green, LedColourType.None);
			InputSourceControlSectionParameterControllersBuilder.GainCompensationLedThresholds = new SortedDictionary<double, LedValueEventArgs>
			{
				{
					0.0,
					LedValueEventArgs.Off
				},
				{
					1E-06,
					LedValueEventArgs.Create(LedStatus.On, LedColourType.Yellow, LedColourType.None)
				}
			};
			InputSourceControlSectionParameterControllersBuilder.compensatedGainFunctionName = RegistryScopeOutlineAttribute.ShowNetwork(InputSourceControlParameterId.AchievedGain);
			InputSourceControlSectionParameterControllersBuilder.netIoMicGainFunctionName = RegistryScopeOutlineAttribute.ShowNetwork(InputSourceControlParameterId.NetIoMicGain);
			InputSourceControlSectionParameterControllersBuilder.netIoMicGainCompPointFunctionName = RegistryScopeOutlineAttribute.ShowNetwork(InputSourceControlParameterId.NetIoMicGainCompensationPoint);
			InputSourceControlSectionParameterControllersBuilder.netIoPadFunctionName = RegistryScopeOutlineAttribute.ShowNetwork(InputSourceControlParameterId.NetIoPad);
			InputSourceControlSectionParameterControllersBuilder.netIoPadAmountFunctionName = RegistryScopeOutlineAttribute.ShowNetwork(InputSourceControlParameterId.NetIoPadAmount);
			InputSourceControlSectionParameterControllersBuilder.netIoAutoPadFunctionName = RegistryScopeOutlineAttribute.ShowNetwork(InputSourceControlParameterId.NetIoAutoPadEngage);
			DriveConverterOutlineAttribute.AttachWindow();
			FunctionSerializerOutlineAttribute.CopyBuilder();
		}
	}
	/// <summary>
	/// Exported as an IServerBootstrapComponent; MEF builds it through the private importing
	/// constructor and supplies the port drivers manager.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class LiveDualDomainBootstrapComponent : ServerBootstrapComponent
	{
		/// <summary>
		/// All setup happens in the constructor, so it runs once each time MEF creates the
		/// component.
		/// </summary>
		[ImportingConstructor]
		private LiveDualDomainBootstrapComponent(PRIRORA.Blacklight.BlacklightPortDriversManager portDriversManager)
		{
			PRIRORA.BulkIO.MadiPortsSignalLockStatusListener madiPortsSignalLockStatusListener = new PRIRORA.BulkIO.MadiPortsSignalLockStatusListener();
			PRIRORA.BulkIO.MadiPortsRedundancyController madiPortsRedundancyController = new PRIRORA.BulkIO.MadiPortsRedundancyController();
			// The engine's port lock status and redundancy control get handlers from the new
			// listener and controller, and these are hooked in before port update handling starts
			// below.
			AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler = madiPortsSignalLockStatusListener.SignalLockUpdateHandler;
			AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController = madiPortsRedundancyController.HardwareRangeRedundancyController;
			PRIRORA.Blacklight.BlacklightDeviceDetectionAnnouncer instance = PRIRORA.Blacklight.BlacklightDeviceDetectionAnnouncer.Instance;
			// The device detection announcer is a shared instance; it gets the engine's status
			// push handler before it is handed to the port updates handler.
			instance.SetHardwareStatusChangeAnnouncer(AudioEngine.Instance.BlacklightStatusPushHandler);
			// Starts handling port updates with the injected drivers manager and the same
			// announcer instance.
			new PRIRORA.Blacklight.BlacklightPortUpdatesHandler(portDriversManager, instance).StartHandlingUpdates();
			// Each auto-association is built from its own connected-device detection monitor; the
			// expansion monitor also receives the engine's connected-device-changed announcer.
			new PRIRORA.BlacklightIIBridge.DualDomain.BlacklightBridgeAutoAssociation(new PRIRORA.BlacklightIIBridge.DualDomain.BlacklightBridgeConnectedDeviceDetectionMonitor());
			new PRIRORA.LiveDanteExpansion.DualDomain.LiveDanteExpansionAutoAssociation(new PRIRORA.LiveDanteExpansion.DualDomain.LiveDanteExpansionConnectedDeviceDetectionMonitor(AudioEngine.Instance.LiveDanteExpansionConnectedDeviceChangedAnnouncer));
		}
	}
}
