/*
 * Attribute that gives its base the session string and a prefixed name, whose suffix defaults to
 * the session.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class FileEditorSymbolSite : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public FileEditorSymbolSite(string activeSession, string parentLock) : base(activeSession, "MixedFormatStageBox.AnalogueInput." + parentLock) { }

        /// <summary>
        /// The session is reused as the suffix, so ("S") yields base("S",
        /// "MixedFormatStageBox.AnalogueInput.S").
        /// </summary>
        public FileEditorSymbolSite(string activeSession) : this(activeSession, activeSession) { }
    }
}
