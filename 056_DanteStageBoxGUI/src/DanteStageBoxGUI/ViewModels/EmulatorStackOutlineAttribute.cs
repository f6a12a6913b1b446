/*
 * Annotation that passes its base a first string unchanged and a second string formed by prefixing
 * the suffix with "DanteStageBox.Device.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal class EmulatorStackOutlineAttribute : AssignableControlAttribute
    {
        public EmulatorStackOutlineAttribute(string lockCache, string lastLog)
        : base(lockCache, $"DanteStageBox.Device.{lastLog}") { }

        /// <summary>
        /// Uses the first string as the suffix too, so "Mute" yields "DanteStageBox.Device.Mute".
        /// </summary>
        public EmulatorStackOutlineAttribute(string lockCache)
        : this(lockCache, lockCache) { }
    }
}
