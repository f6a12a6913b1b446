using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
    /// <summary>
    /// Provides a UserControl supplied by a GPIO output.
    /// </summary>
    internal class RegistryInfoSymbolSite : AssignableControlAttribute
    {
        /// <summary>
        /// The control key is the GPIO output prefix plus controlName, so "State" gives
        /// "MadiBridge.GpioOutput.State".
        /// </summary>
        public RegistryInfoSymbolSite(string name, string controlName) : base(name,
            "MadiBridge.GpioOutput." + controlName)
        {
        }

        /// <summary>
        /// Reuses the name as the control key suffix.
        /// </summary>
        public RegistryInfoSymbolSite(string name) : this(name, name)
        {
        }
    }
}
