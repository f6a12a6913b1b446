/*
 * Attribute that hands its base a session string and a name made of a fixed prefix and a suffix.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class MemoryOptionsSymbolSite : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public MemoryOptionsSymbolSite(string activeSession, string parentLock) : base(activeSession, "MixedFormatStageBox.AnalogueOutput." + parentLock) { }

        /// <summary>
        /// The session doubles as the suffix, so ("S") gives the name
        /// "MixedFormatStageBox.AnalogueOutput.S".
        /// </summary>
        public MemoryOptionsSymbolSite(string activeSession) : this(activeSession, activeSession) { }
    }
}
