using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.RalneRen
{
    internal static class SystemModelSelector
    {
        public static HashSet<Model> GetModelsForCurrentSystem(Dictionary<Model, HashSet<Model>> relatedModels)
        {
            // The collection of models that apply to the current system
            var list = new HashSet<Model>();
            var currentSystem = PRIRORA.RalneRen.SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            if (currentSystem != Model.None)
            {
                // Add current system as the default
                list.Add(currentSystem);
                // Add the models related to the current system
                if (relatedModels.TryGetValue(currentSystem, out var related))
                {
                    list.UnionWith(related);
                }
            }
            return list;
        }
    }
}
