/*
 * Builds the "Redundancy Switching" menu branch and adds soft-key items only for the redundancy
 * features that the console options report as supported. If neither option is set, the branch
 * comes back with no children.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Platform;
using PRIRORA.Utils.DependencyFactory;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    internal class IconSerializerReferenceToken : ConditionEditorReferenceToken
    {
        public IconSerializerReferenceToken()
        {
        }

        public static MenuListNode RebuildFunction()
        {
            var siteSummary = SaveIcon("Redundancy Switching");
            // Backup audio server support adds a take/release pair. Both items share the
            // DspConnectionPermitted target and differ only in SwitchOn versus SwitchOff.
            if (Options.Options.SupportsBackupAudioServer)
            {
                siteSummary.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Take Active Control",
                    "PressHold.SwitchOn.DspConnectionPermitted", AssignerRegularity.AllRegulars)));
                siteSummary.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Release Active Control",
                    "PressHold.SwitchOff.DspConnectionPermitted", AssignerRegularity.AllRegulars)));
            }
            // Checked independently of the backup option, so either group, both or neither may
            // appear.
            if (Options.Options.SupportsRedundantDsp)
            {
                siteSummary.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Switch T-Engine",
                    "PressHold.ToggleActiveDsp", AssignerRegularity.AllRegulars)));
            }

            return siteSummary;
        }
    }
}
