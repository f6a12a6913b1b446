/*
 * Attribute that hands its base a session string and a name built from a fixed prefix followed by
 * a suffix.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class DialogEditorSymbolSite : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public DialogEditorSymbolSite(string activeSession, string parentLock) : base(activeSession, "MixedFormatStageBox.AnalogueInputWithMic." + parentLock) { }

        /// <summary>
        /// With the session reused as the suffix, ("X") becomes base("X",
        /// "MixedFormatStageBox.AnalogueInputWithMic.X").
        /// </summary>
        public DialogEditorSymbolSite(string activeSession) : this(activeSession, activeSession) { }
    }
}
