using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace PRIRORA.RalneRen.Platform
{
    /// <summary>
    /// The current model comes first in the set, followed by its related models. When the current
    /// model is None, the result is empty.
    /// </summary>
    internal static class IconHelper
    {
        /// <summary>
        /// Construct a list of icon map names with the current model listed first followed by any currently related alternate card set icon model maps
        /// </summary>
        public static HashSet<Model> GetIconMapModels(Dictionary<Model, HashSet<Model>> relatedModels)
        {
            var res = new HashSet<Model>();

            var currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            if (currentModel != Model.None)
            {
                res.Add(currentModel);
                // Add relational map to current model
                if (relatedModels.TryGetValue(currentModel, out var altModels))
                {
                    res.UnionWith(altModels);
                }
            }
            return res;
        }
    }
}
