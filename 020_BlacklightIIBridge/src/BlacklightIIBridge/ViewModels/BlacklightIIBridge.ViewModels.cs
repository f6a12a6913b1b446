/*
 * Declares an assignable-control attribute subtype pairing a category header with a device
 * parameter identifier.
 */
namespace BlacklightIIBridge.ViewModels
{
    internal class WindowType : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        /// <summary>
        /// Always passes null as the base attribute's third argument.
        /// </summary>
        public WindowType(string categoryHeader, PRIRORA.BlacklightIIBridge.DeviceParameterId containerInstance) : base(categoryHeader, containerInstance, ((string)null)) { }
    }
}
