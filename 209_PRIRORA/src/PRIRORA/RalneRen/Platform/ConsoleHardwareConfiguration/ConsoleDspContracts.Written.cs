using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration {
	/// <summary>
	/// The DSP contracts per console model, with only the members the audio engine and its connection manager call. The
	/// contracts' figures stand in no file of this version (ConsoleDspContracts.cs beside this is
	/// another version's), so they are read from the settings file <see cref="ContractsFileName"/>.
	/// </summary>
	public static class ConsoleDspContracts {
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ConsoleDspContracts", SourceLevels.Information);

		/// <summary>
		/// The settings file that gives each model's DSP pools: "model.HardwareVariants = variant, ...",
		/// "model.rate.Fixed.type = number", "model.rate.Effects.rackType = number, cost" and
		/// "model.rate.EffectsTotalCost = cost" a line, '#' starting a comment.
		/// </summary>
		public const string ContractsFileName = "DspContracts.cfg";

		private static readonly Lazy<Dictionary<Model, DspContract>> modelContracts = new Lazy<Dictionary<Model, DspContract>>(ReadContracts);

		/// <summary>
		/// The contracts file in the config folder (SystemFilePaths.ConfigFileDir), else the copy that ships
		/// beside this assembly.
		/// </summary>
		public static string ContractsFilePath {
			get {
				if (SystemFilePaths.ProductFileStructureKnown) {
					string configured = Path.Combine(SystemFilePaths.ConfigFileDir, ContractsFileName);
					if (File.Exists(configured)) return configured;
				}
				return Path.Combine(Path.GetDirectoryName(typeof(ConsoleDspContracts).Assembly.Location), ContractsFileName);
			}
		}

		private static Dictionary<Model, DspContract> ReadContracts() {
			var variants = new Dictionary<Model, DspHardwareVariant[]>();
			var fixedProcessing = new Dictionary<Model, Dictionary<DspContract.FixedProcessingType, Dictionary<SampleRate, int>>>();
			var effects = new Dictionary<Model, Dictionary<EffectsRackType, Dictionary<SampleRate, DspContract.EffectsResource.TypeResource>>>();
			var totalCosts = new Dictionary<Model, Dictionary<SampleRate, double>>();
			foreach (string line in File.ReadAllLines(ContractsFilePath)) {
				string[] setting = line.Split('#')[0].Split('=');
				if (setting.Length != 2) continue;
				string[] key = setting[0].Trim().Split('.');
				string[] values = setting[1].Split(',').Select(value => value.Trim()).ToArray();
				var model = (Model)Enum.Parse(typeof(Model), key[0]);
				if (key.Length == 2) {
					variants[model] = values.Select(value => (DspHardwareVariant)Enum.Parse(typeof(DspHardwareVariant), value)).ToArray();
					continue;
				}
				var rate = (SampleRate)Enum.Parse(typeof(SampleRate), key[1]);
				if (key[2] == "EffectsTotalCost") {
					Entry(totalCosts, model)[rate] = double.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture);
				} else if (key[2] == "Fixed") {
					Entry(Entry(fixedProcessing, model), (DspContract.FixedProcessingType)Enum.Parse(typeof(DspContract.FixedProcessingType), key[3]))[rate] = int.Parse(values[0]);
				} else {
					Entry(Entry(effects, model), (EffectsRackType)Enum.Parse(typeof(EffectsRackType), key[3]))[rate] = new DspContract.EffectsResource.TypeResource {
						MaxNum = int.Parse(values[0]), Cost = double.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture) };
				}
			}
			return variants.Keys.Union(fixedProcessing.Keys).Union(effects.Keys).Union(totalCosts.Keys).ToDictionary(model => model, model => new DspContract(
				variants.TryGetValue(model, out var hardwareVariants) ? hardwareVariants : null,
				new DspContract.FixedProcessingResource(fixedProcessing.TryGetValue(model, out var fixedResource) ? fixedResource : null),
				new DspContract.EffectsResource(effects.TryGetValue(model, out var effectsResource) ? effectsResource : null,
					totalCosts.TryGetValue(model, out var totalCost) ? totalCost : null)));
		}

		private static TValue Entry<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key) where TValue : new() {
			if (!dictionary.TryGetValue(key, out var value)) dictionary[key] = value = new TValue();
			return value;
		}

		/// <summary>
		/// The largest numbers of the contracts of the models of the DSP family in use (Options), at every
		/// sample rate; only the numbers are merged, the costs are NaN.
		/// </summary>
		public static DspContract MaxNumbersDspContract {
			get {
				var contracts = modelContracts.Value.Where(pair => (Options.Options.UsesLiveDsp && pair.Key.IsInLiveFamily()) ||
					(Options.Options.UsesBroadcastDsp && pair.Key.IsInBroadcastFamily())).Select(pair => pair.Value).ToList();
				var sampleRates = Enum.GetValues(typeof(SampleRate)).Cast<SampleRate>().ToArray();
				var fixedProcessing = Enum.GetValues(typeof(DspContract.FixedProcessingType)).Cast<DspContract.FixedProcessingType>().ToDictionary(type => type,
					type => sampleRates.ToDictionary(rate => rate, rate => contracts.Select(contract => contract.FixedProcessing.GetNum(type, rate)).DefaultIfEmpty(0).Max()));
				var effects = Enum.GetValues(typeof(EffectsRackType)).Cast<EffectsRackType>().ToDictionary(type => type,
					type => sampleRates.ToDictionary(rate => rate, rate => new DspContract.EffectsResource.TypeResource {
						MaxNum = contracts.Select(contract => contract.Effects.GetMaxNum(type, rate)).DefaultIfEmpty(0).Max(), Cost = double.NaN }));
				return new DspContract(null, new DspContract.FixedProcessingResource(fixedProcessing), new DspContract.EffectsResource(effects));
			}
		}

		public static DspContract GetDspContract(Model model) {
			DspContract contract;
			// A missing model is logged as an error and yields null rather than throwing.
			if (modelContracts.Value.TryGetValue(model, out contract)) return contract;
			traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find DspContract for model {0}", model);
			return null;
		}

		/// <summary>
		/// The contract of the model the capabilities viewer gives now (the effects rack's type manager reads it).
		/// </summary>
		public static DspContract GetCurrentModelDspContract() {
			return GetDspContract(SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue());
		}

		/// <summary>
		/// The current model's total effects resource at the current sample rate (the effects rack's DSP budget); 0 for
		/// a model with no contract.
		/// </summary>
		public static double GetCurrentTotalEffectsResourceCost() {
			var contract = GetCurrentModelDspContract();
			return contract != null ? contract.Effects.GetTotalCostResource(SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue()) : 0;
		}

		/// <summary>
		/// The current model's cost of one effect of the type at the current sample rate; 0 for a model with no contract.
		/// </summary>
		public static double GetCurrentDspResourceCost(EffectsRackType type) {
			var contract = GetCurrentModelDspContract();
			return contract != null ? contract.Effects.GetCost(type, SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue()) : 0;
		}

		public static bool ModelIsCompatibleWithDsp(Model model, DspHardwareVariant dspHardwareVariant) {
			// An unknown model, or one with no variant list, reports as not compatible.
			var dspHardwareVariants = GetDspContract(model)?.HardwareVariants;
			return (dspHardwareVariants != null && System.Array.IndexOf(dspHardwareVariants, dspHardwareVariant) >= 0);
		}
	}
}
