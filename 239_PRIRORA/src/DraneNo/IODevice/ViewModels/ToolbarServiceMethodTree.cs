/*
 * Sealed attribute that forwards a string and a TemperatureSensorParameterId to the
 * AssignableControlAttribute constructor, with null always given as the third argument.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.DraneNo.JalveVik;

namespace DraneNo.IODevice.ViewModels
{
    #pragma warning disable CS1591
    internal sealed class ToolbarServiceMethodTree : AssignableControlAttribute
    {
        public ToolbarServiceMethodTree(string outputCollection, TemperatureSensorParameterId childWrapper) : base(outputCollection, childWrapper, null)
        {
        }
    }
}
