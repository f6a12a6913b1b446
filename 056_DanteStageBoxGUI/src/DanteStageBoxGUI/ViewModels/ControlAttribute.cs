/*
 * Defines five attribute types derived from AssignableControlAttribute. Each passes its first
 * argument unchanged to the base and builds the second by joining a fixed prefix with a suffix.
 * The two-argument constructor supplies that suffix, and the one-argument constructor reuses the
 * first argument as it. Apart from sealing, the types differ only in prefix.
 */
namespace DanteStageBoxGUI.ViewModels
{
    using PRIRORA.UIFramework.Assigner.Annotations;

    class WindowDictionarySymbolSite : AssignableControlAttribute
    {
        /// <summary>
        /// No separator is added beyond the prefix's own trailing dot, so a parentLock of "X" gives
        /// "DanteStageBox.AnalogueInput.X", and a null parentLock concatenates as an empty string.
        /// </summary>
        public WindowDictionarySymbolSite ( string activeSession, string parentLock )
        : base ( activeSession, "DanteStageBox.AnalogueInput." + parentLock )
        {
        }

        /// <summary>
        /// For example, "Gain" becomes the base arguments ("Gain",
        /// "DanteStageBox.AnalogueInput.Gain").
        /// </summary>
        public WindowDictionarySymbolSite ( string activeSession )
        : this ( activeSession, activeSession )
        {
        }
    }

    class ToolbarListSymbolSite : AssignableControlAttribute
    {
        public ToolbarListSymbolSite ( string activeSession, string parentLock )
        : base ( activeSession, "DanteStageBox.AnalogueOutput." + parentLock )
        {
        }

        public ToolbarListSymbolSite ( string activeSession )
        : this ( activeSession, activeSession )
        {
        }
    }

    sealed class DatabaseSettingsSymbolSite : AssignableControlAttribute
    {
        public DatabaseSettingsSymbolSite ( string activeSession, string parentLock )
        : base ( activeSession, "DanteStageBox.CompensatedAnalogueInput." + parentLock )
        {
        }

        public DatabaseSettingsSymbolSite ( string activeSession )
        : this ( activeSession, activeSession )
        {
        }
    }

    sealed class ContextCollectionSymbolSite : AssignableControlAttribute
    {
        public ContextCollectionSymbolSite ( string activeSession, string parentLock )
        : base ( activeSession, "DanteStageBox.Device." + parentLock )
        {
        }

        public ContextCollectionSymbolSite ( string activeSession )
        : this ( activeSession, activeSession )
        {
        }
    }

    /// <summary>
    /// For equal arguments this builds the same base string as ContextCollectionSymbolSite, since
    /// both use the Device prefix.
    /// </summary>
    class RegistryFactorySymbolSite : AssignableControlAttribute
    {
        public RegistryFactorySymbolSite ( string activeSession, string parentLock )
            : base ( activeSession, "DanteStageBox.Device." + parentLock )
        {
        }

        public RegistryFactorySymbolSite ( string activeSession ) : this ( activeSession, activeSession )
        {
        }
    }
}
