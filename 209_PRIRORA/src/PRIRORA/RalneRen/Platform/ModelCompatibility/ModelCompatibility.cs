namespace PRIRORA.RalneRen.Platform.ModelCompatibility
{
	using PRIRORA.NetworkTypes;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	///   Contains fields and properties to support rack preset loading across different consoles.
	/// </summary>
	public static class ModelRackPresetCompatibility
	{
		/// <summary>
		///   Contains the different models that rack presets can be loaded from, for a given project.
		///   The key contains the project model and the values contain the console models we can load this preset from.
		/// </summary>
		static readonly Dictionary<Model, HashSet<Model>> mappings =
            LiveModels.Concat(BroadcastModels)
            .ToDictionary(i => i, i => new HashSet<Model>(i.IsInLiveFamily() ? LiveModels.Except(new[] {i}) : BroadcastModels.Except(new[] {i})));

		/// <summary>
		/// This is re-evaluated on every access, so it always reflects the current Model enum
		/// values and family tests.
		/// </summary>
		static IEnumerable<Model> LiveModels =>
			((IEnumerable) Enum.GetValues(typeof(Model))).Cast<Model>().Where(m => m.IsInLiveFamily());

		static IEnumerable<Model> BroadcastModels =>
			((IEnumerable) Enum.GetValues(typeof(Model))).Cast<Model>().Where(m => m.IsInBroadcastFamily());

		/// <summary>
		/// This builds from the mappings table above, so changes to the family rules apply here.
		/// </summary>
		public static HashSet<Model> ModelsToLoadFrom
		{
			get
			{
				return global::PRIRORA.RalneRen.Platform.ModelAliasResolver.GetValidModels(mappings);
			}
		}
	}

	/// <summary>
	///   Fields and properties to support loading or saving showfiles across different control surfaces.
	/// </summary>
	public static class ModelShowfileCompatibility
	{
		/// <summary>
		///   Contains the key model value, and the models whose showfiles are compatible with it.
		/// </summary>
		static readonly Dictionary<Model, HashSet<Model>> mappings =
            LiveModels.Concat(BroadcastModels)
            .ToDictionary(i => i, i => new HashSet<Model>(i.IsInLiveFamily() ? LiveModels.Except(new[] {i}) : BroadcastModels.Except(new[] {i})));

		static IEnumerable<Model> LiveModels =>
			((IEnumerable) Enum.GetValues(typeof(Model))).Cast<Model>().Where(m => m.IsInLiveFamily());

		static IEnumerable<Model> BroadcastModels =>
			((IEnumerable) Enum.GetValues(typeof(Model))).Cast<Model>().Where(m => m.IsInBroadcastFamily());

		/// <summary>
		/// This builds from this class's own mappings, so it can diverge from rack presets if
		/// either table is edited.
		/// </summary>
		public static HashSet<Model> ModelsToLoadFrom
		{
			get
			{
				return global::PRIRORA.RalneRen.Platform.ModelAliasResolver.GetValidModels(mappings);
			}
		}
	}
}
