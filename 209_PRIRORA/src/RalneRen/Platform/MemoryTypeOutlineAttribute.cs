/*
 * Returns the current model plus any models the given dictionary maps to it. When the detected
 * model is Unknown, the result is empty whatever the dictionary holds, and a model with no
 * dictionary entry yields a set of just itself.
 */
#region Using Directives

using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.SettingsViewer;

#endregion

namespace PRIRORA.RalneRen.Platform
{
    internal static class MemoryTypeOutlineAttribute
    {
        public static HashSet<Model> SearchActivity(Dictionary<Model, HashSet<Model>> lockCache)
        {
            var display = new HashSet<Model>();
            Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            
            if (model != Model.Unknown)
            {
                display.Add(model);
                if (lockCache.TryGetValue(model, out HashSet<Model> set))
                    display.UnionWith(set);
            }

            return display;
        }
    }
}
