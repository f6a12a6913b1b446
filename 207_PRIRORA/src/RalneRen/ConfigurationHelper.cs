/*
 * Builds the set of models that apply to this console: the current model from the capabilities
 * viewer plus any models the given map lists for it.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.RalneRen
{
    internal static class ConfigurationHelper
    {
        public static HashSet<Model> GetCurrentModels(Dictionary<Model, HashSet<Model>> modelDependencies)
        {
            var models = new HashSet<Model>();

            Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            if (currentModel != Model.Unknown)
            {
                models.Add(currentModel);

                HashSet<Model> relatedModels;
                // An Unknown current model yields an empty set; a model missing from the map
                // yields a set holding only itself.
                if (modelDependencies.TryGetValue(currentModel, out relatedModels))
                {
                    models.UnionWith(relatedModels);
                }
            }

            return models;
        }
    }
}
