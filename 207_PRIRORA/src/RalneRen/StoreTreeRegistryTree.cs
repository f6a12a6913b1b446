/*
 * Builds the set of models that go with the currently selected model: that model plus whatever the
 * dictionary maps it to.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.RalneRen
{
    internal static class StoreTreeRegistryTree
    {
        public static HashSet<Model> ConnectWindow(Dictionary<Model, HashSet<Model>> urlList)
        {
            var result = new HashSet<Model>();
            var distSetting = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            // An undefined current model yields an empty set without consulting the dictionary.
            if (distSetting != Model.UNDEFINED)
            {
                result.Add(distSetting);
                if (urlList.TryGetValue(distSetting, out var others))
                {
                    // The set merges duplicates, so a listed entry equal to the current model is
                    // not repeated.
                    result.UnionWith(others);
                }
            }
            return result;
        }
    }
}
