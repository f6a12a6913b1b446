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
	/// The DSP contracts per console model: the static constructor of ConsoleDspContracts.cs beside this, which gives each
	/// model's contract, stands in no file, so the contracts are read from the settings file <see cref="ContractsFileName"/>.
	/// </summary>
	public static partial class ConsoleDspContracts {
		static ConsoleDspContracts() {
			traceSource = new SeverityTraceSource("ConsoleDspContracts", SourceLevels.Information);
			modelContracts = ReadContracts();
			allContracts = modelContracts.Values.ToArray();
			maxNumbersDspContract = CreateMaxNumbersDspContract();
		}

		/// <summary>
		/// The settings file that gives each model's DSP pools: "model.HardwareVariants = variant, ...",
		/// "model.rate.Fixed.type = number", "model.rate.Effects.rackType = number, cost" and
		/// "model.rate.EffectsTotalCost = cost" a line, '#' starting a comment.
		/// </summary>
		public const string ContractsFileName = "DspContracts.cfg";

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
	}
}
