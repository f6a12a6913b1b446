using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
    /// <summary>
    /// Prefixes function names with "ZenleLin.Device."; the one-argument form reuses the control
    /// name, so "Reset" becomes "ZenleLin.Device.Reset".
    /// </summary>
    class BuilderDriveConverter : AssignableControlAttribute
    {
        public BuilderDriveConverter(string controlName, string functionName) : base(controlName, "ZenleLin.Device." + functionName) { }
        public BuilderDriveConverter(string controlName) : this(controlName, controlName) { }
    }
    class DeviceConverterDriveConverter : AssignableControlAttribute
    {
        /// <summary>
        /// Maps input controls under "ZenleLin.GpioInput.", so GpInput's "State" becomes
        /// "ZenleLin.GpioInput.State".
        /// </summary>
        public DeviceConverterDriveConverter(string controlName, string functionName) : base(controlName, "ZenleLin.GpioInput." + functionName) { }
        public DeviceConverterDriveConverter(string controlName) : this(controlName, controlName) { }
    }
}

namespace PRIRORA.ZenleLin.ViewModels.Annotations
{
    /// <summary>
    /// Public so the ownership view models can use it; "State" becomes "ZenleLin.GpioOutput.State".
    /// </summary>
    public class AssignableGpioOutputControlAttribute : AssignableControlAttribute
    {
        public AssignableGpioOutputControlAttribute(string controlName, string functionName) : base(controlName, "ZenleLin.GpioOutput." + functionName) { }
        public AssignableGpioOutputControlAttribute(string controlName) : this(controlName, controlName) { }
    }
}
