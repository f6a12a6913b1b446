/*
 * Describes a DSP contract: the hardware variants it applies to, plus lookup tables of
 * fixed-processing counts and effects limits and costs, each keyed by sample rate. A missing
 * lookup entry answers 0, NaN or a fixed large cost rather than throwing. Filtering by hardware
 * variant builds a new contract that shares the same two resource objects.
 */
namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
	using System.Collections.Generic;
	using System.Linq;

	using PRIRORA.NetworkTypes;
	using PRIRORA.UtilsLib;

	public class DspContract
	{
		private PRIRORA.NetworkTypes.DspHardwareVariant[] _hardwareVariants;
		private DspContract.FixedProcessingResource _fixedProcessing;
		private DspContract.EffectsResource _effects;

		/// <summary>
		/// Any null argument is replaced by an empty array or an empty resource. The setters are
		/// private and used only here, so all three properties are non-null after construction.
		/// </summary>
		public DspContract(PRIRORA.NetworkTypes.DspHardwareVariant[] hardwareVariants = null, DspContract.FixedProcessingResource fixedProcessing = null, DspContract.EffectsResource effects = null)
		{
			this.HardwareVariants = hardwareVariants ?? new PRIRORA.NetworkTypes.DspHardwareVariant[0];
			this.FixedProcessing = fixedProcessing ?? new DspContract.FixedProcessingResource(null);
			this.Effects = effects ?? new DspContract.EffectsResource(null, null);
		}

		public PRIRORA.NetworkTypes.DspHardwareVariant[] HardwareVariants { get => this._hardwareVariants; private set => this._hardwareVariants = value; }

		public DspContract.FixedProcessingResource FixedProcessing { get => this._fixedProcessing; private set => this._fixedProcessing = value; }

		public DspContract.EffectsResource Effects { get => this._effects; private set => this._effects = value; }

		/// <summary>
		/// Intersect keeps the distinct allowed variants that this contract also has, in the
		/// allowed sequence's order. For example, allowed {A, B, B} and own {B, C} give {B}. The
		/// resource objects are passed by reference, so the copy shares them.
		/// </summary>
		public DspContract CopyAndFilterHardwareVariants(IEnumerable<PRIRORA.NetworkTypes.DspHardwareVariant> allowedHardwareVariants)
		{
			return new DspContract(allowedHardwareVariants.Intersect(this.HardwareVariants).ToArray(), this.FixedProcessing, this.Effects);
		}

		public class FixedProcessingResource
		{
			private readonly Dictionary<DspContract.FixedProcessingType, Dictionary<PRIRORA.NetworkTypes.SampleRate, int>> resource;

			/// <summary>
			/// A null argument leaves the table empty, and every GetNum call then returns 0.
			/// </summary>
			public FixedProcessingResource(Dictionary<DspContract.FixedProcessingType, Dictionary<PRIRORA.NetworkTypes.SampleRate, int>> resource = null)
			{
				this.resource = new Dictionary<DspContract.FixedProcessingType, Dictionary<PRIRORA.NetworkTypes.SampleRate, int>>();
				if (resource != null)
				{
					this.resource.AddRange(resource);
				}
			}

			/// <summary>
			/// Both the processing type and the sample rate must be present. If either key is
			/// missing, the result is 0.
			/// </summary>
			public int GetNum(DspContract.FixedProcessingType type, PRIRORA.NetworkTypes.SampleRate sampleRate)
			{
				return (!this.resource.ContainsKey(type) || !this.resource[type].ContainsKey(sampleRate)) ? 0 : this.resource[type][sampleRate];
			}
		}

		public class EffectsResource
		{
			/// <summary>
			/// Total cost per sample rate, kept separately from the per-rack-type table.
			/// </summary>
			private readonly Dictionary<PRIRORA.NetworkTypes.SampleRate, double> totalCostResource;
			private readonly Dictionary<PRIRORA.NetworkTypes.EffectsRackType, Dictionary<PRIRORA.NetworkTypes.SampleRate, DspContract.EffectsResource.TypeResource>> resource;

			public EffectsResource(Dictionary<PRIRORA.NetworkTypes.EffectsRackType, Dictionary<PRIRORA.NetworkTypes.SampleRate, DspContract.EffectsResource.TypeResource>> resource = null, Dictionary<PRIRORA.NetworkTypes.SampleRate, double> totalCostResource = null)
			{
				this.resource = new Dictionary<PRIRORA.NetworkTypes.EffectsRackType, Dictionary<PRIRORA.NetworkTypes.SampleRate, DspContract.EffectsResource.TypeResource>>();
				if (resource != null)
				{
					this.resource.AddRange(resource);
				}
				this.totalCostResource = new Dictionary<PRIRORA.NetworkTypes.SampleRate, double>();
				if (totalCostResource != null)
				{
					this.totalCostResource.AddRange(totalCostResource);
				}
			}

			/// <summary>
			/// A missing rate gives NaN, and every comparison with NaN is false, so callers must
			/// test for it with double.IsNaN.
			/// </summary>
			public double GetTotalCostResource(PRIRORA.NetworkTypes.SampleRate sampleRate)
			{
				return !this.totalCostResource.ContainsKey(sampleRate) ? double.NaN : this.totalCostResource[sampleRate];
			}

			/// <summary>
			/// A missing rack type or rate gives 0.
			/// </summary>
			public int GetMaxNum(PRIRORA.NetworkTypes.EffectsRackType type, PRIRORA.NetworkTypes.SampleRate sampleRate)
			{
				return (!this.resource.ContainsKey(type) || !this.resource[type].ContainsKey(sampleRate)) ? 0 : this.resource[type][sampleRate].MaxNum;
			}

			public double GetCost(PRIRORA.NetworkTypes.EffectsRackType type, PRIRORA.NetworkTypes.SampleRate sampleRate)
			{
				// A missing pair gives a fixed cost of 999999999.0, not 0. An entry that is
				// present but left at its default still gives 0.
				return (!this.resource.ContainsKey(type) || !this.resource[type].ContainsKey(sampleRate)) ? 999999999.0 : this.resource[type][sampleRate].Cost;
			}

			/// <summary>
			/// Mutable value type: a struct read from the dictionary is a copy, so setting a
			/// property on it does not change the stored entry.
			/// </summary>
			public struct TypeResource
			{
				private int _maxNum;
				private double _cost;

				public int MaxNum { get => this._maxNum; set => this._maxNum = value; }

				public double Cost { get => this._cost; set => this._cost = value; }
			}
		}

		/// <summary>
		/// Keys for the outer dictionary of FixedProcessingResource.
		/// </summary>
		public enum FixedProcessingType
		{
			Adder,
			AllPass,
			AutoFader,
			AutoMixGroup,
			AutoMixMember,
			Bus,
			Comp,
			Dynamics1,
			Dynamics2,
			Eq,
			Fader,
			Gate,
			LongDelay,
			SampleMeter,
			MonitorSection,
			StudioMonitor,
			FFTOverlay
		}
	}
}
