/*
 * Builds the set of models to consider: the current model plus any related models mapped to it.
 * The set is empty when the current model is 0, and a model missing from the map contributes only
 * itself.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace PRIRORA.RalneRen.Platform
{
	internal static class MemorySettingsDirectoryManager
	{
		public static HashSet<Model> AttachComponent(Dictionary<Model, HashSet<Model>> relatedModels)
		{
			HashSet<Model> models = new HashSet<Model>();
			Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
			if (currentModel != 0)
			{
				models.Add(currentModel);
				if (relatedModels.TryGetValue(currentModel, out var related))
				{
					models.UnionWith(related);
				}
			}
			return models;
		}
	}
}
