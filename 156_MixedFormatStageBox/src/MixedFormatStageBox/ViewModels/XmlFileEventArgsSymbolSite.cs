/*
 * Attribute that hands its base a session string and a name built from a fixed prefix and a
 * suffix.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class XmlFileEventArgsSymbolSite : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        /// <summary>
        /// The suffix is appended after the dot, so ("S", "L") produces base("S",
        /// "MixedFormatStageBox.Device.L").
        /// </summary>
        public XmlFileEventArgsSymbolSite(string activeSession, string parentLock) : base(activeSession, "MixedFormatStageBox.Device." + parentLock) { }

        public XmlFileEventArgsSymbolSite(string activeSession) : this(activeSession, activeSession) { }
    }
}
