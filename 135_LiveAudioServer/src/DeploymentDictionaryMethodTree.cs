/*
 * Builds one ParameterController for each input-source parameter id that has a mapping-key
 * attribute, and returns them in a dictionary keyed by id with each controller's MappingKey set
 * from that attribute. IncreaseProcessAndPublishLine walks the static mappingKeys table, and
 * CreateController picks the controller class for each id through a switch. Each controller's
 * FunctionId comes from the provider delegate given to the constructor, looked up by the id's enum
 * name. Most controllers share the same AutoSection instance. Dispose clears the provider, so
 * controllers and function ids can only be obtained before disposal; afterwards, calling the null
 * delegate throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	internal sealed class DeploymentDictionaryMethodTree :
		DisposableObject
	{
		/// <summary>
		/// This field is not readonly because Dispose sets it to null.
		/// </summary>
		private Func<string, FunctionId> functionIdProvider;
		private readonly AutoSection autoSection;
		public DeploymentDictionaryMethodTree(Func<string, FunctionId> functionIdProvider,
						 AutoSection autoSection)
		{
			this.functionIdProvider = functionIdProvider;
			this.autoSection = autoSection;
		}
        /// <summary>
        /// Entries whose attribute value is null are dropped, so ids without a mapping key never
        /// get a controller; each key is derived from the attribute together with its own id.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, ParameterMappingKey> mappingKeys = AttributeHelpers
                .GetFromEnumEntries<InputSourceControlParameterId, ParameterMappingKeyAttribute>()
                .Where(i => i.Value != null)
                .ToDictionary(i => i.Key,
                              i => i.Value.GetParameterMappingKey(i.Key));
		/// <summary>
		/// Holds three alternative names, abbreviation first and full wording last, for the mic
		/// compensation-point controller; the three arrays below play the same role for the other
		/// compensation parameters.
		/// </summary>
		private static readonly string[] micGainCompensationPointNames = new[]
                                                       {
                                                           "MGCP",
                                                           "Mic Gain Comp Pt",
                                                           "Mic Gain Compensation Point",
                                                       };
		private static readonly string[] micGainCompensatingTrimNames = new[]
                                                      {
                                                          "MGCT",
                                                          "Mic Gain Comp Trim",
                                                          "Mic Gain Compensating Trim",
                                                      };
		private static readonly string[] lineGainCompensationPointNames = new[]
                                                        {
                                                            "LGCP",
                                                            "Line Gain Comp Pt",
                                                            "Line Gain Compensation Point",
                                                        };
        private static readonly string[] lineGainCompensatingTrimNames = new[]
                                          {
                                              "LGCT",
                                              "Line Gain Comp Trim",
                                              "Line Gain Compensating Trim",
                                          };
		/// <summary>
		/// Asserts that the static table exists before it is enumerated.
		/// </summary>
		private static IEnumerable<KeyValuePair<InputSourceControlParameterId, ParameterMappingKey>>
			MappingKeys
		{
			get
			{
				var keys = mappingKeys;
				PriroraAssert.Assert(keys != null);
				return keys;
			}
		}
		/// <summary>
		/// Creates fresh controllers on every call, one per entry of MappingKeys; the ids are
		/// unique because they come from a dictionary, so ToDictionary cannot hit a duplicate key.
		/// </summary>
		public Dictionary<InputSourceControlParameterId, ParameterController>
			IncreaseProcessAndPublishLine()
		{
			return MappingKeys
				.ToDictionary(i => i.Key,
							  CreateMappedController);
		}
		/// <summary>
		/// Looks the function id up by the parameter's enum name (for example, Mute is requested as
		/// "Mute") and asserts that the provider returned one.
		/// </summary>
		public FunctionId HideFormAndPublishLine(InputSourceControlParameterId parameterId)
		{
			var functionId = functionIdProvider(parameterId.RebuildServer());
			PriroraAssert.Assert(functionId != null);
			return functionId;
		}
		/// <summary>
		/// Every id that carries a mapping key needs a case here; an id reaching the default branch
		/// throws ArgumentException, which aborts the whole IncreaseProcessAndPublishLine call.
		/// </summary>
		private ParameterController CreateController(InputSourceControlParameterId parameterId)
		{
			var functionId = HideFormAndPublishLine(parameterId);
			switch(parameterId)
			{
				case InputSourceControlParameterId.Attention:
					return new AttentionParameterController(functionId,
															autoSection);
				case InputSourceControlParameterId.PhantomPower:
					return new PhantomPowerParameterController(functionId,
															   autoSection);
				case InputSourceControlParameterId.Mute:
					return new MuteParameterController(functionId,
													   autoSection);
				case InputSourceControlParameterId.Gain:
					return new AnalogueGainParameterController(functionId,
															   autoSection);
				case InputSourceControlParameterId.GainOffset:
					return new GainOffsetParameterController(functionId);
				case InputSourceControlParameterId.AchievedGain:
					return new AchievedGainParameterController(functionId);
				case InputSourceControlParameterId.HighSensitivity:
					return new HighGainSensitivityParameterController(functionId,
																	  autoSection);
				case InputSourceControlParameterId.Pad:
					return new LiveMicAmpPadParameterController(functionId,
																autoSection);
				case InputSourceControlParameterId.HpfIn:
					return new HpfInParameterController(functionId,
														autoSection);
				case InputSourceControlParameterId.NetIoMicGain:
					return new GroupedFloatAnalogueGainParameterController(functionId,
																		   autoSection);
				case InputSourceControlParameterId.NetIoMicGainCompensationPoint:
					return new GroupedFloatAnalogueGainParameterController(functionId,
																		   autoSection,
																		   micGainCompensationPointNames);
				// The trim controllers use the overload that takes 0 in place of autoSection,
				// unlike the compensation-point controllers above.
				case InputSourceControlParameterId.NetIoMicGainCompensatingTrim:
					return new GroupedFloatAnalogueGainParameterController(functionId,
																		   0,
																		   micGainCompensatingTrimNames);
				case InputSourceControlParameterId.ResetNetIoMicGainCompensation:
					return new ResetGainCompensationParameterController(functionId,
																		autoSection);
				case InputSourceControlParameterId.NetIoLineGain:
					return new GroupedFloatAnalogueGainParameterController(functionId,
																		   autoSection);
				case InputSourceControlParameterId.NetIoLineGainCompensationPoint:
					return new GroupedFloatAnalogueGainParameterController(functionId,
																		   autoSection,
																		   lineGainCompensationPointNames);
				case InputSourceControlParameterId.NetIoLineGainCompensatingTrim:
					return new GroupedFloatAnalogueGainParameterController(functionId,
																		   0,
																		   lineGainCompensatingTrimNames);
				case InputSourceControlParameterId.ResetNetIoLineGainCompensation:
					return new ResetGainCompensationParameterController(functionId,
																		autoSection);
				// Both clip flags use the same controller type and are told apart only by their
				// function id.
				case InputSourceControlParameterId.UncompensatedSignalClipFlag:
					return new LatchedSignalClipFlagParameterController(functionId);
				case InputSourceControlParameterId.CompensatedSignalClipFlag:
					return new LatchedSignalClipFlagParameterController(functionId);
				case InputSourceControlParameterId.NetIoAnalogueMicInputMode:
					return new DanteMicModeParameterController(functionId,
															   autoSection);
				case InputSourceControlParameterId.NetIoAutoPadEngage:
					return new AutoPadParameterController(functionId,
														  autoSection);
				case InputSourceControlParameterId.NetIoPad:
					return new PadParameterController(functionId,
													  autoSection);
				// Pad amount is also built with 0 instead of autoSection.
				case InputSourceControlParameterId.NetIoPadAmount:
					return new PadAmountParameterController(functionId,
															0);
				case InputSourceControlParameterId.LimiterIn:
					return new LimiterParameterController(functionId,
														  autoSection);
				case InputSourceControlParameterId.LimiterActive:
					return new LimiterActiveParameterController(functionId,
																autoSection);
				case InputSourceControlParameterId.GainAudition:
					return new AuditionParameterController(functionId,
														   autoSection);
				// Owner name takes only the function id, like GainOffset and AchievedGain.
				case InputSourceControlParameterId.OwnerName:
					return new GroupedOwnerNameParameterController(functionId);
				case InputSourceControlParameterId.LocalOwnership:
					return new GroupedLocalOwnershipStateParameterController(functionId,
																			 autoSection);
				default:
					throw new ArgumentException(nameof(parameterId));
			}
		}
		/// <summary>
		/// The finally block makes sure base-class disposal runs even if clearing the provider
		/// throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					functionIdProvider = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		/// <summary>
		/// The mapping key is assigned after construction, so controller constructors run without
		/// it.
		/// </summary>
		private ParameterController CreateMappedController(KeyValuePair<InputSourceControlParameterId, ParameterMappingKey> entry)
		{
			var controller = CreateController(entry.Key);
			controller.MappingKey = entry.Value;
			return controller;
		}
	}
}
