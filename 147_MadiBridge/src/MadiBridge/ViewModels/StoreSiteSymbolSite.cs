using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
    /// <summary>
    /// Provides a UserControl supplied by a Device.
    /// </summary>
    internal class StoreSiteSymbolSite : AssignableControlAttribute
    {
        /// <summary>
        /// The control key is the device prefix plus controlName, so controlName "Gain" gives
        /// "MadiBridge.Device.Gain".
        /// </summary>
        public StoreSiteSymbolSite(string name, string controlName) : base(name,
            "MadiBridge.Device." + controlName)
        {
        }

        /// <summary>
        /// The name serves as both the name and the control key suffix.
        /// </summary>
        public StoreSiteSymbolSite(string name) : this(name, name)
        {
        }
    }
}
