/*
 * Attribute that supplies its base with a session string and a prefixed name, whose suffix
 * defaults to the session.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class WindowListSymbolSite : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public WindowListSymbolSite(string activeSession, string parentLock) : base(activeSession, "MixedFormatStageBox.DigitalInputPair." + parentLock) { }

        /// <summary>
        /// Reusing the session as the suffix turns ("W") into base("W",
        /// "MixedFormatStageBox.DigitalInputPair.W").
        /// </summary>
        public WindowListSymbolSite(string activeSession) : this(activeSession, activeSession) { }
    }
}
