/*
 * Sealed annotation that passes its base a first string unchanged and a second formed by prefixing
 * the suffix with "DanteStageBox.CompensatedAnalogueInput.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal sealed class TreeNodeDictionaryOutlineAttribute : AssignableControlAttribute
    {
        public TreeNodeDictionaryOutlineAttribute(string lockCache, string lastLog)
        : base(lockCache, $"DanteStageBox.CompensatedAnalogueInput.{lastLog}") { }

        /// <summary>
        /// Reuses the first string as the suffix, so "Gain" yields
        /// "DanteStageBox.CompensatedAnalogueInput.Gain".
        /// </summary>
        public TreeNodeDictionaryOutlineAttribute(string lockCache)
        : this(lockCache, lockCache) { }
    }
}
