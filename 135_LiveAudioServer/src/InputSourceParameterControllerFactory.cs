/*
 * Builds one ParameterController for each InputSourceControlParameterId entry that carries a
 * ParameterMappingKey attribute. Function ids come from a caller-supplied delegate keyed by the
 * parameter's name, and most controllers also receive the shared AutoSection.
 * CreateParameterControllers walks the attribute map, builds each controller through the switch in
 * CreateParameterController, then stamps it with its mapping key. Dispose drops the delegate, so
 * the factory must not create controllers afterwards.
 */
namespace LiveAudioServer {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using LiveAudioServer.IO;
	using PRIRORA.NetworkTypes;
	using PRIRORA.SolraLor.GenericControl;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.SolraLor.Parameters.Annotations;
	using PRIRORA.ConsoleIO.Control;
	using PRIRORA.TempestDante.IODevice.GenericControl;
	using PRIRORA.UtilsLib;

	// Uses Linq to Objects for set initialisation.
	internal sealed class InputSourceParameterControllerFactory : PRIRORA.UtilsLib.Composition.EphemeralObject{
		/// <summary>
		/// Not readonly because Dispose clears it.
		/// </summary>
		Func<string, FunctionId> getFunctionId;
		readonly AutoSection autoSection;

		public InputSourceParameterControllerFactory(Func<string, FunctionId> getFunctionId, AutoSection autoSection){
			this.getFunctionId = getFunctionId;
			this.autoSection = autoSection;
		}

#region Compensation names

		/// <summary>
		/// These name sets go only to the compensation point and trim controllers; the plain mic
		/// and line gain controllers get null instead.
		/// </summary>
		static readonly string[] micGainCompensationPointNames = new string[]{
			"MGCP",
			"Mic Gain Comp Pt",
			"Mic Gain Compensation Point",
		};

		static readonly string[] micGainCompensatingTrimNames = new string[]{
			"MGCT",
			"Mic Gain Comp Trim",
			"Mic Gain Compensating Trim",
		};

		static readonly string[] lineGainCompensationPointNames = new string[]{
			"LGCP",
			"Line Gain Comp Pt",
			"Line Gain Compensation Point",
		};

		static readonly string[] lineGainCompensatingTrimNames = new string[]{
			"LGCT",
			"Line Gain Comp Trim",
			"Line Gain Compensating Trim",
		};
#endregion

#region SolraLor parameters  

		/// <summary>
		/// Entries whose attribute resolves to null are dropped, and each key is built with the
		/// enum value it belongs to, once for the whole type.
		/// </summary>
		static readonly Dictionary<InputSourceControlParameterId, ParameterMappingKey> mappingKeys = AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, ParameterMappingKeyAttribute>().Where(entry => entry.Value != null).ToDictionary(entry => entry.Key, entry => entry.Value.GetParameterMappingKey(entry.Key));

		static IEnumerable<KeyValuePair<InputSourceControlParameterId, ParameterMappingKey>> MappingKeys { get { return mappingKeys; } }

		public Dictionary<InputSourceControlParameterId, ParameterController> CreateParameterControllers() {
			// Each call builds fresh controllers; an attributed id with no case in the switch
			// throws ArgumentException and no dictionary is returned.
			return MappingKeys.ToDictionary(entry => entry.Key, CreateMappedParameterController);
		}
#endregion

		public FunctionId GetFunctionId(InputSourceControlParameterId parameterId) {
			// The delegate is keyed by the enum name from ToKey, not by the enum value.
			return getFunctionId.Invoke(parameterId.ToKey());
		}

		ParameterController CreateParameterController(InputSourceControlParameterId parameterId) {
			var functionId = GetFunctionId(parameterId);

			// Gain offset, achieved gain, clip flags and owner name controllers are built without
			// the AutoSection.
			switch (parameterId) {
				case InputSourceControlParameterId.Attention:						return new AttentionParameterController(functionId, autoSection);
				case InputSourceControlParameterId.PhantomPower:					return new PhantomPowerParameterController(functionId, autoSection);
				case InputSourceControlParameterId.Mute:							return new MuteParameterController(functionId, autoSection);

				case InputSourceControlParameterId.Gain:							return new AnalogueGainParameterController(functionId, autoSection);
				case InputSourceControlParameterId.GainOffset:						return new GainOffsetParameterController(functionId);
				case InputSourceControlParameterId.AchievedGain:					return new AchievedGainParameterController(functionId);

				case InputSourceControlParameterId.HighSensitivity:					return new HighGainSensitivityParameterController(functionId, autoSection);
				case InputSourceControlParameterId.Pad:								return new LiveMicAmpPadParameterController(functionId, autoSection);

				case InputSourceControlParameterId.HpfIn:							return new HpfInParameterController(functionId, autoSection);

				case InputSourceControlParameterId.NetIoMicGain:  					return new GroupedFloatAnalogueGainParameterController(functionId, autoSection, null);
				case InputSourceControlParameterId.NetIoMicGainCompensationPoint:	return new GroupedFloatAnalogueGainParameterController(functionId, autoSection, micGainCompensationPointNames);
				// The trim controllers pass 0 where the other grouped gain controllers pass
				// autoSection.
				case InputSourceControlParameterId.NetIoMicGainCompensatingTrim: 	return new GroupedFloatAnalogueGainParameterController(functionId, 0, micGainCompensatingTrimNames);
				case InputSourceControlParameterId.ResetNetIoMicGainCompensation:	return new ResetGainCompensationParameterController(functionId, autoSection);

				case InputSourceControlParameterId.NetIoLineGain: 					return new GroupedFloatAnalogueGainParameterController(functionId, autoSection, null);
				case InputSourceControlParameterId.NetIoLineGainCompensationPoint: 	return new GroupedFloatAnalogueGainParameterController(functionId, autoSection, lineGainCompensationPointNames);
				case InputSourceControlParameterId.NetIoLineGainCompensatingTrim:  	return new GroupedFloatAnalogueGainParameterController(functionId, 0, lineGainCompensatingTrimNames);
				case InputSourceControlParameterId.ResetNetIoLineGainCompensation: 	return new ResetGainCompensationParameterController(functionId, autoSection);

				// Both clip flags use the same controller type and differ only in their function
				// id.
				case InputSourceControlParameterId.UncompensatedSignalClipFlag:  	return new LatchedSignalClipFlagParameterController(functionId);
				case InputSourceControlParameterId.CompensatedSignalClipFlag:  		return new LatchedSignalClipFlagParameterController(functionId);

				case InputSourceControlParameterId.NetIoAnalogueMicInputMode:		return new DanteMicModeParameterController(functionId, autoSection);

				case InputSourceControlParameterId.NetIoPad:						return new PadParameterController(functionId, autoSection);

				case InputSourceControlParameterId.LimiterIn:						return new LimiterParameterController(functionId, autoSection);

				case InputSourceControlParameterId.LimiterActive:					return new LimiterActiveParameterController(functionId, autoSection);

				case InputSourceControlParameterId.GainAudition:					return new AuditionParameterController(functionId, autoSection);
				case InputSourceControlParameterId.OwnerName:						return new GroupedOwnerNameParameterController(functionId);
				case InputSourceControlParameterId.LocalOwnership:					return new GroupedLocalOwnershipStateParameterController(functionId, autoSection);

				// The exception message is the literal text "parameterId".
				default: throw new ArgumentException("parameterId");
			}
		}

		protected override void Dispose(bool disposing) {
			// The finally block makes sure the base class is disposed even if clearing the field
			// fails.
			try {
				if (disposing)
					getFunctionId = null;
			} finally {
				base.Dispose(disposing);
			}
		}

		ParameterController CreateMappedParameterController(KeyValuePair<InputSourceControlParameterId, ParameterMappingKey> entry){
			var controller = CreateParameterController(entry.Key);
			// The mapping key is set after construction, so a controller's constructor cannot rely
			// on it.
			controller.MappingKey = entry.Value;
			return controller;
		}
	}
}
