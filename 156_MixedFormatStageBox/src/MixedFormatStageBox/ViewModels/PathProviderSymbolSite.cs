/*
 * Attribute that passes its base a session string and a name joined from a fixed prefix and a
 * suffix.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class PathProviderSymbolSite : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        /// <summary>
        /// An empty parentLock gives just the prefix, "MixedFormatStageBox.AnalogueInputWithLine.",
        /// with its trailing dot.
        /// </summary>
        public PathProviderSymbolSite(string activeSession, string parentLock) : base(activeSession, "MixedFormatStageBox.AnalogueInputWithLine." + parentLock) { }

        public PathProviderSymbolSite(string activeSession) : this(activeSession, activeSession) { }
    }
}
