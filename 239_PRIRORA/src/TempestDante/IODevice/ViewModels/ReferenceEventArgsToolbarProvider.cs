/*
 * Derives from AssignableControlAttribute and pairs a name with a FanParameterId.
 */
namespace TempestDante.IODevice.ViewModels
{
    using PRIRORA.TempestDante.JalveVik;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal sealed class ReferenceEventArgsToolbarProvider : AssignableControlAttribute
    {
        /// <summary>
        /// The typed parameter admits only FanParameterId values; null always fills the base's
        /// third argument.
        /// </summary>
        public ReferenceEventArgsToolbarProvider(string name, FanParameterId parameterId) : base(name, parameterId, null)
        {
        }
    }
}
