/*
 * Collects the models to treat as current: the capabilities viewer's current model plus every
 * model mapped as compatible with it.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.RalneRen
{
	internal static class ModelCompatibility
	{
		public static HashSet<Model> GetCurrentModels(Dictionary<Model, HashSet<Model>> compatibleModels)
		{
			HashSet<Model> hashSet = new HashSet<Model>();
			Model data = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
			// When no model is set the result stays empty, even if the map has an entry for None.
			if (data != Model.None)
			{
				hashSet.Add(data);
				HashSet<Model> collection;
				if (compatibleModels.TryGetValue(data, out collection))
				{
					hashSet.UnionWith(collection);
				}
			}
			return hashSet;
		}
	}
}
