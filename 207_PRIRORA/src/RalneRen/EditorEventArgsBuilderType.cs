/*
 * Builds the set of models related to the current model reported by the capabilities viewer: the
 * current model itself, plus every model the given dictionary maps it to.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.RalneRen
{
    internal static class EditorEventArgsBuilderType
    {
        public static HashSet<Model> SplitReference(Dictionary<Model, HashSet<Model>> parentName)
        {
            var hashSet = new HashSet<Model>();
            var value = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

            // An Unknown current model yields an empty set, even if the dictionary has an entry
            // for Unknown.
            if (Model.Unknown == value)
                return hashSet;

            hashSet.Add(value);

            HashSet<Model> blocks;
            if (parentName.TryGetValue(value, out blocks))
                hashSet.UnionWith(blocks);

            return hashSet;
        }
    }
}
