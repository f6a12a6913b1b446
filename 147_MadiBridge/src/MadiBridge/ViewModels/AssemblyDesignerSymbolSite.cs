using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
    /// <summary>
    /// Provides a UserControl supplied by a GPIO input.
    /// </summary>
    internal class AssemblyDesignerSymbolSite : AssignableControlAttribute
    {
        /// <summary>
        /// The control key is the GPIO input prefix plus controlName, so "Level" gives
        /// "MadiBridge.GpioInput.Level".
        /// </summary>
        public AssemblyDesignerSymbolSite(string name, string controlName) : base(name,
            "MadiBridge.GpioInput." + controlName)
        {
        }

        /// <summary>
        /// Reuses the name as the control key suffix.
        /// </summary>
        public AssemblyDesignerSymbolSite(string name) : this(name, name)
        {
        }
    }
}
