/*
 * Creates one ParameterController for each InputSourceControlParameterId that has a
 * ParameterMappingKeyAttribute, keyed by id and stamped with that id's mapping key. Function ids
 * come from the injected createFunctionId delegate, which receives the id's enum name with an
 * optional prefix. CreateController picks the controller type per id and passes the shared
 * AutoSection to those that take one. Dispose clears the delegate, so controllers and function ids
 * must be requested before disposal.
 */
namespace LiveAudioServer
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using LiveAudioServer.IO;
	using PRIRORA.ConsoleIO.Control;
	using PRIRORA.SolraLor.GenericControl;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.SolraLor.Parameters.Annotations;
	using PRIRORA.NetworkTypes;
	using PRIRORA.TempestDante.IODevice.GenericControl;
	using PRIRORA.UtilsLib;

	internal sealed class MethodDesignerSymbolSite : DisposableObject
	{
		/// <summary>
		/// Built once per type. Entries whose attribute lookup gives null are dropped, and each
		/// remaining attribute computes its key from its own id; only ids in this map get
		/// controllers.
		/// </summary>
		private static readonly Dictionary<InputSourceControlParameterId, ParameterMappingKey> mappingKeys = AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, ParameterMappingKeyAttribute>()
		           .Where(entry => entry.Value != null)
		           .ToDictionary(entry => entry.Key, entry => entry.Value.GetParameterMappingKey(entry.Key));

		/// <summary>
		/// Name lists for the compensation point and trim controllers; the mic and line sets differ
		/// only in their leading word.
		/// </summary>
		private static readonly string[] micGainCompensationPointNames = new[] { "MGCP", "Mic Gain Comp Pt", "Mic Gain Compensation Point" };
		private static readonly string[] micGainCompensatingTrimNames = new[] { "MGCT", "Mic Gain Comp Trim", "Mic Gain Compensating Trim" };
		private static readonly string[] lineGainCompensationPointNames = new[] { "LGCP", "Line Gain Comp Pt", "Line Gain Compensation Point" };
		private static readonly string[] lineGainCompensatingTrimNames = new[] { "LGCT", "Line Gain Comp Trim", "Line Gain Compensating Trim" };
		/// <summary>
		/// Not readonly so that Dispose can clear it.
		/// </summary>
		private Func<string, FunctionId> createFunctionId;
		private readonly AutoSection autoSection;

		public MethodDesignerSymbolSite(Func<string, FunctionId> createFunctionId, AutoSection autoSection)
		{
			this.createFunctionId = createFunctionId;
			this.autoSection = autoSection;
		}

		private static IEnumerable<KeyValuePair<InputSourceControlParameterId, ParameterMappingKey>> MappingKeyEntries
		{
			get
			{
				Dictionary<InputSourceControlParameterId, ParameterMappingKey> entries = mappingKeys;
				PriroraAssert.Assert(entries != null);
				return entries;
			}
		}

		/// <summary>
		/// Builds a new dictionary with new controllers on every call. An id that has a mapping key
		/// but no case in CreateController makes the whole call throw ArgumentException.
		/// </summary>
		public Dictionary<InputSourceControlParameterId, ParameterController> TestReferenceAndSaveStream()
		{
			return MappingKeyEntries.ToDictionary(entry => entry.Key, this.CreateMappedController);
		}

		public FunctionId DeleteSymbolAndSaveStream(InputSourceControlParameterId parameterId, string prefix)
		{
			// Null and empty prefixes both give the bare enum name; e.g. HighSensitivity with
			// "PressHold." gives "PressHold.HighSensitivity".
			FunctionId argsFunctionId = createFunctionId((string.IsNullOrEmpty(prefix) ? string.Empty : prefix) + parameterId.ChangeMemory());
			// The delegate must not return null for any mapped id.
			PriroraAssert.Assert(argsFunctionId != null);
			return argsFunctionId;
		}

		/// <summary>
		/// Uses the bare enum name as the function id text.
		/// </summary>
		public FunctionId DeleteSymbolAndSaveStream(InputSourceControlParameterId parameterId)
		{
			return DeleteSymbolAndSaveStream(parameterId, string.Empty);
		}

		ParameterController CreateController(InputSourceControlParameterId parameterId)
		{
			FunctionId argsFunctionId = DeleteSymbolAndSaveStream(parameterId);

			// Most controllers receive the shared autoSection. Gain offset, achieved gain, clip
			// flag, owner name and wireless status controllers receive only the function id.
			switch (parameterId)
			{
			case InputSourceControlParameterId.Attention:

				return new AttentionParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.PhantomPower:

				return new PhantomPowerParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.Mute:

				return new MuteParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.Gain:

				return new AnalogueGainParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.GainOffset:

				return new GainOffsetParameterController(argsFunctionId);

			case InputSourceControlParameterId.AchievedGain:

				return new AchievedGainParameterController(argsFunctionId);

			case InputSourceControlParameterId.HighSensitivity:

				// HighSensitivity also receives the name of a second function id built with the
				// "PressHold." prefix.
				return new HighGainSensitivityParameterController(argsFunctionId, this.autoSection, this.DeleteSymbolAndSaveStream(parameterId, "PressHold." ).Name);

			case InputSourceControlParameterId.Pad:

				return new LiveMicAmpPadParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.HpfIn:

				return new HpfInParameterController(argsFunctionId, this.autoSection);
                
			// Plain mic gain passes no name list, unlike the compensation point and trim below.
			case InputSourceControlParameterId.NetIoMicGain:

				return new GroupedFloatAnalogueGainParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.NetIoMicGainCompensationPoint:

				return new GroupedFloatAnalogueGainParameterController(argsFunctionId, this.autoSection, micGainCompensationPointNames);

			case InputSourceControlParameterId.NetIoMicGainCompensatingTrim:

				// The compensating trims, like NetIoPadAmount below, pass default(AutoSection)
				// instead of the shared section.
				return new GroupedFloatAnalogueGainParameterController(argsFunctionId, default(AutoSection), micGainCompensatingTrimNames);

			case InputSourceControlParameterId.ResetNetIoMicGainCompensation:

				return new ResetGainCompensationParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.NetIoLineGain:

				// Line gain mirrors the mic gain cases, using the line name lists.
				return new GroupedFloatAnalogueGainParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.NetIoLineGainCompensationPoint:

				return new GroupedFloatAnalogueGainParameterController(argsFunctionId, this.autoSection, lineGainCompensationPointNames);

			case InputSourceControlParameterId.NetIoLineGainCompensatingTrim:

				return new GroupedFloatAnalogueGainParameterController(argsFunctionId, default(AutoSection), lineGainCompensatingTrimNames);

			case InputSourceControlParameterId.ResetNetIoLineGainCompensation:

				return new ResetGainCompensationParameterController(argsFunctionId, this.autoSection);

			// Both clip flags use the same controller type and differ only by their function id.
			case InputSourceControlParameterId.UncompensatedSignalClipFlag:

				return new LatchedSignalClipFlagParameterController(argsFunctionId);

			case InputSourceControlParameterId.CompensatedSignalClipFlag:

				return new LatchedSignalClipFlagParameterController(argsFunctionId);

			case InputSourceControlParameterId.NetIoAnalogueMicInputMode:

				return new DanteMicModeParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.NetIoAutoPadEngage:

				return new AutoPadParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.NetIoPad:

				return new PadParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.NetIoPadAmount:

				return new PadAmountParameterController(argsFunctionId, default(AutoSection));

			case InputSourceControlParameterId.LimiterIn:

				return new LimiterParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.LimiterActive:

				return new LimiterActiveParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.GainAudition:

				return new AuditionParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.OwnerName:

				return new GroupedOwnerNameParameterController(argsFunctionId);

			case InputSourceControlParameterId.LocalOwnership:

				return new GroupedLocalOwnershipStateParameterController(argsFunctionId, this.autoSection);

			case InputSourceControlParameterId.WirelessStageboxRFPowerBars:

				return new WirelessRfStatusParameterController(argsFunctionId);

			case InputSourceControlParameterId.WirelessStageboxBatteryBars:

				return new WirelessBatteryStatusParameterController(argsFunctionId);
			}

			// Reached for any id without a case above; the message is the parameter name, not the
			// value.
			throw new ArgumentException("parameterId");
		}

		/// <summary>
		/// The delegate is cleared only on explicit disposal, and finally ensures the base disposal
		/// runs even if clearing throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.createFunctionId = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Value selector for TestReferenceAndSaveStream. The mapping key is assigned after
		/// construction, replacing any key the controller set itself.
		/// </summary>
		private ParameterController CreateMappedController(KeyValuePair<InputSourceControlParameterId, ParameterMappingKey> entry)
		{
			ParameterController parameter = CreateController(entry.Key);
			parameter.MappingKey = entry.Value;
			return parameter;
		}
	}
}
