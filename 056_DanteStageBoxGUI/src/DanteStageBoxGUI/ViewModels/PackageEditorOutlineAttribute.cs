/*
 * Annotation that passes its base a first string unchanged and a second formed by prefixing the
 * suffix with "DanteStageBox.AnalogueOutput.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal class PackageEditorOutlineAttribute : AssignableControlAttribute
    {
        public PackageEditorOutlineAttribute(string lockCache, string lastLog)
        : base(lockCache, $"DanteStageBox.AnalogueOutput.{lastLog}") { }

        /// <summary>
        /// Reuses the first string as the suffix, so "Level" yields
        /// "DanteStageBox.AnalogueOutput.Level".
        /// </summary>
        public PackageEditorOutlineAttribute(string lockCache)
        : this(lockCache, lockCache) { }
    }
}
