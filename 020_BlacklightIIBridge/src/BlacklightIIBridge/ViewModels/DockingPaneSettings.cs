/*
 * Declares an assignable-control attribute built from a name and a device parameter id, passing
 * null as the base's third argument.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.BlacklightIIBridge;

namespace BlacklightIIBridge.ViewModels
{
    internal class DockingPaneSettings : AssignableControlAttribute
    {
        public DockingPaneSettings(string name, DeviceParameterId id)
            : base(name, id, null)
        {
        }
    }
}
