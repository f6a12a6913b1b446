/*
 * Builds one ParameterController for each input-source parameter id whose enum entry carries a
 * ParameterMappingKeyAttribute. ToggleSymbolAndAddCommand walks SupportedParameters and passes
 * each entry to CreateMappedParameterController. That method calls CreateParameterController,
 * which gets the FunctionId from the injected name-to-id delegate and picks the controller class
 * from the id. It then attaches the entry's mapping key to the controller. Dispose releases the
 * delegate, so all generation and id lookups must happen before disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using LiveAudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	/// <summary>
	/// Handles functionality associated with the generation of <see cref="ParameterController"/> s for a
	/// <see cref="RemoteInputSource"/>.
	/// </summary>
	internal sealed class NodeQueueDriveConverter : DisposableObject
	{
		/// <summary>
		/// This field is not readonly because Dispose clears it to null.
		/// </summary>
		private Func<string, FunctionId> functionIdProvider;

		/// <summary>
		/// Most controllers receive this section, but the trims and the pad amount are given
		/// default(AutoSection) instead.
		/// </summary>
		private readonly AutoSection autoSection;

		/// <summary>
		/// The delegate turns a full function name (optional prefix plus stem) into a FunctionId
		/// and must not return null for any name it is asked for.
		/// </summary>
		public NodeQueueDriveConverter(Func<string, FunctionId> functionIdProvider, AutoSection autoSection)
		{
			this.functionIdProvider = functionIdProvider;
			this.autoSection = autoSection;
		}

		/// <summary>
		/// A dictionary containing mappings between <see cref="InputSourceControlParameterId"/> and
		/// <see cref="ParameterMappingKey"/>, generated using the attribute <see cref="ParameterMappingKeyAttribute"/>.
		/// </summary>
		private static readonly Dictionary<InputSourceControlParameterId, ParameterMappingKey> parameterMappingKeys =
				AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, ParameterMappingKeyAttribute>()
					.Where(entry => !(entry.Value is null))
					.ToDictionary(entry => entry.Key, entry => entry.Value.GetParameterMappingKey(entry.Key));

		/// <summary>
		/// Display names of the mic gain compensation point parameter.
		/// </summary>
		private static readonly string[] micGainCompensationPointNames =
		{
			"MGCP",
			"Mic Gain Comp Pt",
			"Mic Gain Compensation Point"
		};

		/// <summary>
		/// Display names of the mic gain compensating trim parameter.
		/// </summary>
		private static readonly string[] micGainCompensatingTrimNames =
		{
			"MGCT",
			"Mic Gain Comp Trim",
			"Mic Gain Compensating Trim"
		};

		/// <summary>
		/// Display names of the line gain compensation point parameter.
		/// </summary>
		private static readonly string[] lineGainCompensationPointNames =
		{
			"LGCP",
			"Line Gain Comp Pt",
			"Line Gain Compensation Point"
		};

		/// <summary>
		/// Display names of the line gain compensating trim parameter.
		/// </summary>
		private static readonly string[] lineGainCompensatingTrimNames =
		{
			"LGCT",
			"Line Gain Comp Trim",
			"Line Gain Compensating Trim"
		};

		/// <summary>
		/// Returns the collection of parameters supported by an input source.
		/// </summary>
		private static IEnumerable<KeyValuePair<InputSourceControlParameterId, ParameterMappingKey>>
			SupportedParameters
		{
			get
			{
				// The static dictionary is built once, at type initialisation, and enum entries
				// whose attribute is null are dropped, so only attributed ids are ever generated.
				var mappings = parameterMappingKeys;
				PriroraAssert.Assert(!(mappings is null));
				return mappings;
			}
		}

		/// <summary>
		/// Generates all the parameters supported by an input source.
		/// </summary>
		public Dictionary<InputSourceControlParameterId, ParameterController> ToggleSymbolAndAddCommand()
		{
			// Keys come straight from a dictionary, so they cannot clash, but an attributed id
			// with no case in CreateParameterController throws ArgumentException and aborts the
			// whole result.
			return
					SupportedParameters.ToDictionary(entry => entry.Key, CreateMappedParameterController);
		}

		/// <summary>
		/// Gets the id of a function corresponding to the provided <see cref="InputSourceControlParameterId"/>
		/// and name prefix.
		/// </summary>
		public FunctionId DisconnectTreeNodeAndAddCommand(InputSourceControlParameterId parameterId,
		                                                  string                        prefix)
		{
			// A null or empty prefix contributes nothing, so the name is just the stem; for
			// example, prefix "PressHold." and stem S give the name "PressHold.S".
			var functionId = functionIdProvider((string.IsNullOrEmpty(prefix)
					                                     ? string.Empty
					                                     : prefix) + InputSourceControlParameterNames.ToFunctionNameStem(parameterId));
			// A null id from the delegate fails this assert rather than being returned.
			PriroraAssert.Assert(!(functionId is null));
			return functionId;
		}

		/// <summary>
		/// Gets the id of a function corresponding to the provided <see cref="InputSourceControlParameterId"/>
		/// </summary>
		public FunctionId DisconnectTreeNodeAndAddCommand(InputSourceControlParameterId parameterId)
		{
			// The plain, unprefixed function name is used for the primary id of every controller.
			return DisconnectTreeNodeAndAddCommand(parameterId, string.Empty);
		}

		/// <summary>
		/// Creates a <see cref="ParameterController"/> for a specific parameter id
		/// </summary>
		/// <remarks>
		/// Assumes that the <see cref="functionIdProvider"/> delegate returns valid <see cref="FunctionId"/> s,
		/// for all provided <see cref="InputSourceControlParameterId"/> s.
		/// </remarks>
		private ParameterController CreateParameterController(InputSourceControlParameterId parameterId)
		{
			// The id is resolved before the switch, so even an unsupported parameter calls the
			// delegate before the default case throws.
			var functionId = DisconnectTreeNodeAndAddCommand(parameterId);

			// Several ids share one controller class and differ only in function id and display
			// names, e.g. both clip flags, both reset parameters and the plain mic and line gains.
			switch (parameterId)
			{
				case InputSourceControlParameterId.Attention:
					return new AttentionParameterController(functionId, autoSection);

				case InputSourceControlParameterId.PhantomPower:
					return new PhantomPowerParameterController(functionId, autoSection);

				case InputSourceControlParameterId.Mute:
					return new MuteParameterController(functionId, autoSection);

				case InputSourceControlParameterId.Gain:
					return new AnalogueGainParameterController(functionId, autoSection);

				case InputSourceControlParameterId.GainOffset:
					// The gain offset and achieved gain, and later the clip flags, owner name and
					// wireless status controllers, are built without any AutoSection.
					return new GainOffsetParameterController(functionId);

				case InputSourceControlParameterId.AchievedGain:
					return new AchievedGainParameterController(functionId);

				case InputSourceControlParameterId.HighSensitivity:
					// High sensitivity needs a second function, resolved with the "PressHold."
					// prefix through the same delegate, and only that id's Name is passed on.
					return new HighGainSensitivityParameterController(functionId, autoSection,
					                                                      DisconnectTreeNodeAndAddCommand(parameterId,
						                                                       "PressHold.").Name);

				case InputSourceControlParameterId.Pad:
					return new LiveMicAmpPadParameterController(functionId, autoSection);

				case InputSourceControlParameterId.HpfIn:
					return new HpfInParameterController(functionId, autoSection);

				case InputSourceControlParameterId.NetIoMicGain:
					return new GroupedFloatAnalogueGainParameterController(functionId, autoSection);

				case InputSourceControlParameterId.NetIoMicGainCompensationPoint:
					// Compensation point and trim controllers get their own display-name arrays,
					// while the plain NetIo gain uses the constructor without names.
					return new GroupedFloatAnalogueGainParameterController(functionId, autoSection,
					                                                       micGainCompensationPointNames);

				case InputSourceControlParameterId.NetIoMicGainCompensatingTrim:
					// The trims pass default(AutoSection) rather than the injected autoSection.
					return new GroupedFloatAnalogueGainParameterController(
							functionId, default(AutoSection), micGainCompensatingTrimNames);

				case InputSourceControlParameterId.ResetNetIoMicGainCompensation:
					return new ResetGainCompensationParameterController(functionId, autoSection);

				case InputSourceControlParameterId.NetIoLineGain:
					return new GroupedFloatAnalogueGainParameterController(functionId, autoSection);

				case InputSourceControlParameterId.NetIoLineGainCompensationPoint:
					return new GroupedFloatAnalogueGainParameterController(functionId, autoSection,
					                                                       lineGainCompensationPointNames);

				case InputSourceControlParameterId.NetIoLineGainCompensatingTrim:
					return new GroupedFloatAnalogueGainParameterController(
							functionId, default(AutoSection), lineGainCompensatingTrimNames);

				case InputSourceControlParameterId.ResetNetIoLineGainCompensation:
					return new ResetGainCompensationParameterController(functionId, autoSection);

				case InputSourceControlParameterId.UncompensatedSignalClipFlag:
					return new LatchedSignalClipFlagParameterController(functionId);

				case InputSourceControlParameterId.CompensatedSignalClipFlag:
					return new LatchedSignalClipFlagParameterController(functionId);

				case InputSourceControlParameterId.NetIoAnalogueMicInputMode:
					return new DanteMicModeParameterController(functionId, autoSection);

				case InputSourceControlParameterId.NetIoAutoPadEngage:
					return new AutoPadParameterController(functionId, autoSection);

				case InputSourceControlParameterId.NetIoPad:
					return new PadParameterController(functionId, autoSection);

				case InputSourceControlParameterId.NetIoPadAmount:
					// Pad amount is also given default(AutoSection), unlike the pad and auto-pad
					// engage controllers above it.
					return new PadAmountParameterController(functionId, default(AutoSection));

				case InputSourceControlParameterId.LimiterIn:
					return new LimiterParameterController(functionId, autoSection);

				case InputSourceControlParameterId.LimiterActive:
					return new LimiterActiveParameterController(functionId, autoSection);

				case InputSourceControlParameterId.GainAudition:
					return new AuditionParameterController(functionId, autoSection);

				case InputSourceControlParameterId.OwnerName:
					return new GroupedOwnerNameParameterController(functionId);

				case InputSourceControlParameterId.LocalOwnership:
					return new GroupedLocalOwnershipStateParameterController(functionId, autoSection);

				case InputSourceControlParameterId.WirelessStageboxRFPowerBars:
					return new WirelessRfStatusParameterController(functionId);

				case InputSourceControlParameterId.WirelessStageboxBatteryBars:
					return new WirelessBatteryStatusParameterController(functionId);

				default:
					// This is reached for any id not listed above; the message carries only the
					// text "parameterId", not the value.
					throw new ArgumentException("parameterId");
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// The delegate is cleared only on an explicit dispose; after that, any id lookup
				// would invoke a null delegate.
				if (disposing)
				{
					functionIdProvider = null;
				}
			}
			finally
			{
				// The finally block makes the base cleanup run even if clearing the field throws.
				base.Dispose(disposing);
			}
		}

		private ParameterController CreateMappedParameterController(KeyValuePair<InputSourceControlParameterId,
		                                                                    ParameterMappingKey>
		                                                                    entry)
		{
			var controller = CreateParameterController(entry.Key);
			// The key from the attribute is set after construction, so every generated controller
			// carries the key of its own enum entry.
			controller.MappingKey = entry.Value;
			return controller;
		}
	}
}
