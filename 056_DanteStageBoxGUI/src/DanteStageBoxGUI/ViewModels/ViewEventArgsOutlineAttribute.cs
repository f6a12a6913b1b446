/*
 * Sealed annotation that passes its base a first string unchanged and a second formed by prefixing
 * the suffix with "DanteStageBox.Device.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal sealed class ViewEventArgsOutlineAttribute : AssignableControlAttribute
    {
        public ViewEventArgsOutlineAttribute(string lockCache, string lastLog)
        : base(lockCache, $"DanteStageBox.Device.{lastLog}") { }

        /// <summary>
        /// Reuses the first string as the suffix, so "Name" yields "DanteStageBox.Device.Name".
        /// </summary>
        public ViewEventArgsOutlineAttribute(string lockCache)
        : this(lockCache, lockCache) { }
    }
}
