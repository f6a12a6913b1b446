/*
 * Maps console models to DSP contracts and answers questions about them: effects resource costs,
 * fixed-processing and effect limits, and which DSP hardware variants a model supports. Every
 * lookup goes through GetDspContract, which reads the readonly modelContracts table. For an
 * unknown model it logs an error and returns null. The cost helpers then return 0 and the
 * compatibility check returns false. Each "Current" method reads the model, and the sample rate
 * where needed, from the settings viewers and passes them to the overload that takes a model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration {
	public static partial class ConsoleDspContracts {
		private static readonly SeverityTraceSource traceSource;
		
		/// <summary>
		/// Used for every EffectsRackType.NoType entry: a limit of 1000 at a cost of 0.
		/// </summary>
		private static readonly DspContract.EffectsResource.TypeResource fixedProcessingTypeResource = new DspContract.EffectsResource.TypeResource() { MaxNum = 1000, Cost = 0 };
		private static readonly DspContract.EffectsResource.TypeResource pluginProcessingTypeResource = new DspContract.EffectsResource.TypeResource() { MaxNum = 20, Cost = 1 };


		/// <summary>
		/// Adds entries for NoType and Blank and returns the same dictionary so calls can be
		/// chained; Dictionary.Add throws ArgumentException if either key is already present.
		/// </summary>
		private static Dictionary<EffectsRackType, DspContract.EffectsResource.TypeResource> AddDefaultTypeResources(
			this Dictionary<EffectsRackType, DspContract.EffectsResource.TypeResource> resources) {
			resources.Add(EffectsRackType.NoType, fixedProcessingTypeResource);
			resources.Add(EffectsRackType.Blank, pluginProcessingTypeResource);
			return resources;
		}

		/// <summary>
		/// Maps each given sample rate to the same shared resource for NoType and Blank; a null
		/// array adds nothing, and a repeated rate makes ToDictionary throw.
		/// </summary>
		private static Dictionary<EffectsRackType, Dictionary<SampleRate, DspContract.EffectsResource.TypeResource>> AddDefaultTypeResources(
			this Dictionary<EffectsRackType, Dictionary<SampleRate, DspContract.EffectsResource.TypeResource>> resources, SampleRate[] sampleRates) {
			if (sampleRates != null) {
				resources.Add(EffectsRackType.NoType, sampleRates.ToDictionary(rate => rate, rate => ConsoleDspContracts.fixedProcessingTypeResource));
				resources.Add(EffectsRackType.Blank, sampleRates.ToDictionary(rate => rate, rate => ConsoleDspContracts.pluginProcessingTypeResource));
			}
			return resources;
		}

		private static readonly DspContract[] allContracts;
		private static readonly Dictionary<Model, DspContract> modelContracts;
		private static readonly DspContract maxNumbersDspContract;
		#region Hardware Variant filters
		/// <summary>
		/// Enum.GetValues is called again each time this property or any filter built on it is
		/// enumerated.
		/// </summary>
		private static IEnumerable<DspHardwareVariant> AllHardwareVariants => Enum.GetValues(typeof (DspHardwareVariant)).Cast<DspHardwareVariant>();
		private static IEnumerable<DspHardwareVariant> T80HardwareVariants => AllHardwareVariants.Where(variant => variant.IsT80());
		private static IEnumerable<DspHardwareVariant> T25HardwareVariants => AllHardwareVariants.Where(variant => variant.IsT25());
		private static IEnumerable<DspHardwareVariant> TE1HardwareVariants => AllHardwareVariants.Where(variant => variant.IsTE1());
		private static IEnumerable<DspHardwareVariant> TE2HardwareVariants => AllHardwareVariants.Where(variant => variant.IsTE2());
		#endregion
		public static DspContract MaxNumbersDspContract => maxNumbersDspContract;
		
		// Generate a new table of effects contracts each time this is called
		private static DspContract CreateMaxNumbersDspContract() {

			// Only model contracts in a family whose DSP option is on take part: live-family
			// models when UsesLiveDsp is set, broadcast-family models when UsesBroadcastDsp is
			// set.
			var contracts = modelContracts.Where(pair => (Options.Options.UsesLiveDsp && pair.Key.IsInLiveFamily()) ||
					(Options.Options.UsesBroadcastDsp && pair.Key.IsInBroadcastFamily()))
				.Select(pair => pair.Value).ToList();

			// Sample Rates
			var sampleRates = Enum.GetValues(typeof(SampleRate)).Cast<SampleRate>().ToArray();
			

			// FixedProcessing
			var fixedProcessingTypes = Enum.GetValues(typeof (DspContract.FixedProcessingType)).Cast<DspContract.FixedProcessingType>();

			// Effects
			var effectsRackTypes = Enum.GetValues(typeof (EffectsRackType)).Cast<EffectsRackType>();

			// The rate key is ignored, so each rate gets the same value: the largest count over
			// all selected contracts and all rates. For example, if contract A allows 4 at one
			// rate and 2 at another and contract B allows 3 at both, every rate gets 4.
			var fixedProcessing = new DspContract.FixedProcessingResource(fixedProcessingTypes.ToDictionary(type => type, type => sampleRates.ToDictionary(rate => rate, _ =>
				contracts.Max(contract => sampleRates.Max(rate => contract.FixedProcessing.GetNum(type, rate))))));

			// Effect limits are reduced the same way; Cost is NaN because a table of maxima has no
			// single cost, so it must not be added into cost totals.
			var effects = new DspContract.EffectsResource(effectsRackTypes.ToDictionary(type => type, type => sampleRates.ToDictionary(rate => rate, _ =>
				new DspContract.EffectsResource.TypeResource { MaxNum = contracts.Max(contract => sampleRates.Max(rate => contract.Effects.GetMaxNum(type, rate))), Cost = double.NaN })));

			return new DspContract(null, fixedProcessing, effects);
		}

		public static DspContract GetDspContract(Model model) {
			DspContract contract;
			// TryGetValue is used so an unknown model reaches the logged error instead of throwing
			// KeyNotFoundException.
			if(modelContracts.TryGetValue(model, out contract )) return contract;
			traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find DspContract for model {0}", model.ToDescription());
			return null;
		}

		public static DspContract GetCurrentModelDspContract() {
			return GetDspContract(SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue());
		}

		public static double GetTotalEffectsResourceCost(Model model, SampleRate sampleRate) {
			var contract = GetDspContract(model);
			// An unknown model yields 0, the same result as a model whose effects cost nothing.
			if (contract != null) return contract.Effects.GetTotalCostResource(sampleRate);
			return 0;
		}
		public static double GetCurrentTotalEffectsResourceCost() {
			return GetTotalEffectsResourceCost(SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue(),
				SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue());
		}

		public static double GetDspResourceCost(Model model, EffectsRackType type, SampleRate sampleRate) {
			var contract = GetDspContract(model);
			if (contract != null) return contract.Effects.GetCost(type, sampleRate);
			return 0;
		}
		public static double GetCurrentDspResourceCost(EffectsRackType type) {
			return GetDspResourceCost(SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue(),
				type,
				SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue());
		}

		public static bool ModelIsCompatibleWithDsp(Model model, DspHardwareVariant dspHardwareVariant) {
			// The null-conditional gives null when the model has no contract or the contract has
			// no variants, and both cases return false.
			var dspHardwareVariants = GetDspContract(model)?.HardwareVariants;
			return (dspHardwareVariants != null && dspHardwareVariants.Contains(dspHardwareVariant));
		}
		public static bool CurrentModelIsCompatibleWithDsp(DspHardwareVariant dspHardwareVariant) {
			return ModelIsCompatibleWithDsp(SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue(),
				dspHardwareVariant);
		}
	}
}
