/*
 * Attribute that passes its base a session string and a name formed from a fixed prefix plus a
 * suffix.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class DialogSerializerSymbolSite : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        /// <summary>
        /// String concatenation treats a null parentLock as empty, so the name is
        /// "MixedFormatStageBox.DigitalOutput." and keeps its trailing dot.
        /// </summary>
        public DialogSerializerSymbolSite(string activeSession, string parentLock) : base(activeSession, "MixedFormatStageBox.DigitalOutput." + parentLock) { }

        public DialogSerializerSymbolSite(string activeSession) : this(activeSession, activeSession) { }
    }
}
