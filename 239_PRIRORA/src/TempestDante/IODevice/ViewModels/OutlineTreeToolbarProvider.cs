/*
 * Derives from AssignableControlAttribute and pairs a name with a TemperatureSensorParameterId.
 */
namespace TempestDante.IODevice.ViewModels
{
    using PRIRORA.TempestDante.JalveVik;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal sealed class OutlineTreeToolbarProvider : AssignableControlAttribute
    {
        /// <summary>
        /// The typed parameter admits only TemperatureSensorParameterId values; null always fills
        /// the base's third argument.
        /// </summary>
        public OutlineTreeToolbarProvider(string name, TemperatureSensorParameterId parameterId) : base(name, parameterId, null) { }
    }
}
