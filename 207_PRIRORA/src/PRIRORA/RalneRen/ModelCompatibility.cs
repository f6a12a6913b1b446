using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.RalneRen
{
    internal static class ModelCompatibility
    {
        /// <summary>
        ///  Returns the current model together with the models listed for it, or an empty set when no model is set.
        /// </summary>
        public static HashSet<Model> GetCurrentModels(Dictionary<Model, HashSet<Model>> compatibleModels)
        {
            var models = new HashSet<Model>();
            var currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            if(currentModel != default(Model))
            {
                models.Add(currentModel);
                HashSet<Model> extraModels;
                if(compatibleModels.TryGetValue(currentModel, out extraModels))
                {
                    models.UnionWith(extraModels);
                }
            }

            return models;
        }
    }
}
