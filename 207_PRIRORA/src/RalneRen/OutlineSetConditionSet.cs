using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.RalneRen
{
	/// <summary>
	/// Helpers for the settings viewer to select the models of the current system.
	/// </summary>
	internal static class OutlineSetConditionSet
	{
		/// <summary>
		/// Collects the current system model, if known, together with the models
		/// that the outputView maps it to.
		/// </summary>
		/// <param name="outputView">The model mapping.</param>
		/// <returns>The current model and its mapped models, or an empty set if the current model is unknown.</returns>
		public static HashSet<Model> HideEmulator(Dictionary<Model, HashSet<Model>> outputView)
		{
			HashSet<Model> result = new HashSet<Model>();
			Model current = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
			// NoModel yields an empty set, so the mapping is never consulted when the current
			// model is unknown.
			if (current != Model.NoModel)
			{
				result.Add(current);
				HashSet<Model> matched;
				// A current model with no mapping entry still returns a set holding just that
				// model.
				if (outputView.TryGetValue(current, out matched))
				{
					result.UnionWith(matched);
				}
			}

			return result;
		}
	}
}
