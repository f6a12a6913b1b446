/*
 * Builds the set of models that apply to this system. It starts from the current model reported by
 * the capabilities viewer and adds the models listed as compatible with it in the given
 * dictionary.
 */
namespace PRIRORA.RalneRen {
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen.SettingsViewer;

    internal static class BuilderContextConditionInfo {

        public static HashSet<Model> ProcessPlugin(Dictionary<Model, HashSet<Model>> compatibleModels) {
            var result = new HashSet<Model>();

            Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            // An undefined current model returns an empty set, and the dictionary is not read.
            if (currentModel != Model.UNDEFINED) {
                result.Add(currentModel);

                HashSet<Model> extras;
                // With no entry for the model, the set holds only the current model.
                if (compatibleModels.TryGetValue(currentModel, out extras)) {
                    result.UnionWith(extras);
                }
            }

            return result;
        }
    }
}
