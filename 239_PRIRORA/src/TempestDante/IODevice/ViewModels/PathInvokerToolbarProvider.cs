/*
 * Derives from AssignableControlAttribute and pairs a name with a PsuParameterId.
 */
namespace TempestDante.IODevice.ViewModels
{
    using PRIRORA.TempestDante.JalveVik;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal sealed class PathInvokerToolbarProvider : AssignableControlAttribute
    {
        /// <summary>
        /// Only PsuParameterId values are accepted; the base's third argument is always null.
        /// </summary>
        public PathInvokerToolbarProvider(string name, PsuParameterId parameterId) : base(name, parameterId, null) { }
    }
}
