/*
 * Builds the set of models that apply here: the platform's current model plus any models the
 * dictionary maps it to, or an empty set when the model is Unknown.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace PRIRORA.RalneRen.Platform
{
    internal static class BitmapDictionaryEditorSerializer
    {
        public static HashSet<Model> ChangeProcess(Dictionary<Model, HashSet<Model>> deviceInformation)
        {
            var models = new HashSet<Model>();

            var platformModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

            if (platformModel != Model.Unknown)
            {
                models.Add(platformModel);

                // A model with no dictionary entry yields just itself; UnionWith drops duplicates.
                if (deviceInformation.TryGetValue(platformModel, out var additionalModels))
                    models.UnionWith(additionalModels);
            }
            return models;
        }
    }
}
