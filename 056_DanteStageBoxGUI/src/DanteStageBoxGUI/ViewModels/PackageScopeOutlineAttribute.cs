/*
 * Annotation that passes its base a first string unchanged and a second formed by prefixing the
 * suffix with "DanteStageBox.AnalogueInput.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal class PackageScopeOutlineAttribute : AssignableControlAttribute
    {
        public PackageScopeOutlineAttribute(string lockCache, string lastLog)
        : base(lockCache, $"DanteStageBox.AnalogueInput.{lastLog}") { }

        /// <summary>
        /// Reuses the first string as the suffix, so "Gain" yields
        /// "DanteStageBox.AnalogueInput.Gain".
        /// </summary>
        public PackageScopeOutlineAttribute(string lockCache)
        : this(lockCache, lockCache) { }
    }
}
