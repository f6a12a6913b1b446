using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace PRIRORA.RalneRen.Platform
{
    /// <summary>
    /// Resolves the hardware models, including their aliases, that apply to the current hardware model.
    /// </summary>
    internal static class ModelAliasResolver
    {
        public static HashSet<Model> GetValidModels(Dictionary<Model, HashSet<Model>> modelAliases)
        {
            var validModels = new HashSet<Model>();

            var currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

            // Add the hardware model and its aliases to the list of valid models.
            if (currentModel != Model.Unknown)
            {
                validModels.Add(currentModel);
                HashSet<Model> aliasSet;
                if (modelAliases.TryGetValue(currentModel, out aliasSet))
                {
                    validModels.UnionWith(aliasSet);
                }
            }

            return validModels;
        }
    }
}
