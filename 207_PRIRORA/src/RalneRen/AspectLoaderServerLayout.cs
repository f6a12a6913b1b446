/*
 * Collects the current capabilities model together with the models the given map links to it.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.Assigner;
using UtilsDotNet;
using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.RalneRen
{
    internal static class AspectLoaderServerLayout
    {
        public static HashSet<Model> EnablePane(Dictionary<Model, HashSet<Model>> nextPropStore)
        {
            var hashSet = new HashSet<Model>();
            var model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            // None yields an empty set; otherwise the current model is included even without a map
            // entry.
            if (model != Model.None)
            {
                hashSet.Add(model);
                if (nextPropStore.TryGetValue(model, out var modelSet))
                {
                    // Duplicates, including the model itself, are ignored.
                    hashSet.UnionWith(modelSet);
                }
            }

            return hashSet;
        }
    }
}
