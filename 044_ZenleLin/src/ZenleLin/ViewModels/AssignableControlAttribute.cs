using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
    internal class DeviceAssignableControlAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// The control name is namespaced as "ZenleLin.Device." + controlName, so "Gain" becomes
        /// "ZenleLin.Device.Gain".
        /// </summary>
        public DeviceAssignableControlAttribute(string name, string controlName)
            : base(name, "ZenleLin.Device." + controlName) { }

        /// <summary>
        /// Reuses the property name as the control name.
        /// </summary>
        public DeviceAssignableControlAttribute(string name) : this(name, name) { }
    }

    internal class GpioInputAssignableControlAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Same pattern under "ZenleLin.GpioInput.".
        /// </summary>
        public GpioInputAssignableControlAttribute(string name, string controlName)
            : base(name, "ZenleLin.GpioInput." + controlName) { }

        public GpioInputAssignableControlAttribute(string name) : this(name, name) { }
    }
}
