/*
 * Attribute that forwards a session string and a prefixed name to its base, with the session as
 * the default suffix.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class OptionsTreeSymbolSite : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        /// <summary>
        /// Only parentLock reaches the name, so ("S", "L") gives base("S",
        /// "MixedFormatStageBox.DigitalInput.L").
        /// </summary>
        public OptionsTreeSymbolSite(string activeSession, string parentLock) : base(activeSession, "MixedFormatStageBox.DigitalInput." + parentLock) { }

        public OptionsTreeSymbolSite(string activeSession) : this(activeSession, activeSession) { }
    }
}
